// Host hooks of the Unity engine stand-in (not Unity API): what the engine itself would do for a
// game - load the startup layout, run frames, feed keys and clicks, make built scenes loadable.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();

        /// <summary>The folder the editor layout (Assets/, Build/, Data/) resolves from.</summary>
        public static string DataRoot = Directory.GetCurrentDirectory();

        public static string PersistentDataPath = Path.Combine(Path.GetTempPath(), "unity-persistent");

        public static RuntimePlatform Platform = RuntimePlatform.WindowsEditor;

        /// <summary>Loads a layout file (the stand-in's text format) into the scene and wakes it.</summary>
        public static GameObject LoadLayout(string path)
        {
            GameObject root = (GameObject)AssetText.Parse(File.ReadAllText(Path.Combine(DataRoot, path)), false);
            Frame.AwakeTree(root);
            return root;
        }

        /// <summary>Runs one frame of the given length in seconds.</summary>
        public static void Step(float deltaTime)
        {
            Time.Advance(deltaTime);
            Input.BeginFrame();
            Frame.Step();
        }

        public static void Press(KeyCode key)
        {
            Input.pendingDown.Add(key);
        }

        public static void Release(KeyCode key)
        {
            Input.pendingUp.Add(key);
        }

        /// <summary>Makes a scene loadable by name; build creates its root object, named after it.</summary>
        public static void RegisterScene(string name, Action build)
        {
            scenes[name] = build;
        }

        /// <summary>A pointer click as the event system delivers it: the button's onClick, then click handlers.</summary>
        public static void Click(GameObject target)
        {
            Button button = target.GetComponent<Button>();
            if (button != null)
            {
                button.onClick.Invoke();
            }
            foreach (Component c in target.components.ToArray())
            {
                IPointerClickHandler handler = c as IPointerClickHandler;
                if (handler != null)
                {
                    handler.OnPointerClick(new PointerEventData { pointerPress = target });
                }
            }
        }

        public static void Seed(int seed)
        {
            Random.InitState(seed);
        }
    }
}
