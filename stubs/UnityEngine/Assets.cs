// Stand-in for the Unity engine API, written from the game's calls: WWW file reads, asset
// bundles, the bundle manifest, Resources and the asynchronous requests, over assets kept as
// UTF-8 text files in the small format that AssetText below defines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;

namespace UnityEngine
{
    /// <summary>Loads complete at once; the game's tasks poll isDone each frame.</summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get { return true; } }
        public float progress { get { return 1f; } }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
    }

    public class RenderTexture : Texture
    {
    }

    public class Cubemap : Texture
    {
    }

    public class AssetBundle : Object
    {
        string _text;

        /// <summary>Bytes that are not an asset in the text format give no bundle, as invalid data does.</summary>
        public static AssetBundleCreateRequest CreateFromMemory(byte[] binary)
        {
            AssetBundle bundle = null;
            string text = binary == null ? null : AssetText.Decode(binary);
            if (text != null && AssetText.IsAsset(text))
            {
                bundle = new AssetBundle { _text = text };
            }
            return new AssetBundleCreateRequest { assetBundle = bundle };
        }

        /// <summary>The bundle's asset if it has that name, else a null asset.</summary>
        public AssetBundleRequest LoadAssetAsync(string name)
        {
            Object asset = AssetText.Parse(_text, true);
            return new AssetBundleRequest { asset = asset != null && asset.name == name ? asset : null };
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
        }
    }

    public class AssetBundleManifest : Object
    {
        internal readonly Dictionary<string, string[]> dependencies = new Dictionary<string, string[]>();

        public string[] GetAllDependencies(string assetBundleName)
        {
            string[] deps;
            return dependencies.TryGetValue(assetBundleName, out deps) ? deps : new string[0];
        }
    }

    public class Resources
    {
        /// <summary>Assets/Resources/&lt;path&gt;.txt under the data root; a missing path gives a null asset.</summary>
        public static ResourceRequest LoadAsync(string path)
        {
            string file = Path.Combine(EngineHost.DataRoot, "Assets", "Resources", path + ".txt");
            return new ResourceRequest { asset = File.Exists(file) ? AssetText.Parse(File.ReadAllText(file), true) : null };
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation();
        }
    }

    /// <summary>Reads file:// URLs and plain paths at once; error is set when the file is missing.</summary>
    public class WWW : IDisposable
    {
        public WWW(string url)
        {
            string path = url.StartsWith("file://") ? url.Substring("file://".Length) : url;
            try
            {
                bytes = File.ReadAllBytes(Path.GetFullPath(path));
            }
            catch (Exception e)
            {
                error = e.Message;
                bytes = new byte[0];
            }
        }

        public bool isDone { get { return true; } }
        public float progress { get { return 1f; } }
        public string error { get; private set; }
        public byte[] bytes { get; private set; }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The asset text format. One object per line, indented two spaces a level:
    ///   Name [Component ...] [key=value ...]
    /// A name with spaces is written in double quotes. Components are type names from the engine
    /// (UnityEngine, UnityEngine.UI) or the game's assembly. Keys: pos=x,y,z (local position),
    /// layer=LayerName, active=false, and for a BoxCollider center=x,y,z and size=x,y,z.
    /// A non-GameObject asset is one line "@Type Name" (RuntimeAnimatorController, AudioClip,
    /// Texture2D, AssetBundleManifest); a manifest lists "bundle: dependency ..." lines after it.
    /// Lines starting with # are comments.
    /// </summary>
    internal static class AssetText
    {
        internal static string Decode(byte[] binary)
        {
            try
            {
                return new UTF8Encoding(false, true).GetString(binary);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        static List<string> Lines(string text)
        {
            return text.Replace("\r", "").Split('\n').Where(l => l.Trim().Length > 0 && !l.TrimStart().StartsWith("#")).ToList();
        }

        internal static bool IsAsset(string text)
        {
            List<string> lines = Lines(text);
            return lines.Count > 0 && !lines[0].StartsWith(" ") && lines[0].IndexOf('\0') < 0;
        }

        internal static Object Parse(string text, bool asAsset)
        {
            List<string> lines = Lines(text);
            if (lines.Count == 0)
            {
                return null;
            }
            if (lines[0].StartsWith("@"))
            {
                return ParseTyped(lines);
            }
            List<GameObject> stack = new List<GameObject>();
            GameObject root = null;
            foreach (string line in lines)
            {
                int depth = (line.Length - line.TrimStart(' ').Length) / 2;
                List<string> tokens = Tokenize(line.Trim());
                GameObject go = new GameObject(tokens[0], asAsset);
                if (depth == 0)
                {
                    root = go;
                }
                else
                {
                    go.transform.Detach();
                    go.transform.AttachTo(stack[depth - 1].transform);
                }
                stack.RemoveRange(depth, stack.Count - depth);
                stack.Add(go);
                foreach (string token in tokens.Skip(1))
                {
                    Apply(go, token);
                }
            }
            return root;
        }

        static Object ParseTyped(List<string> lines)
        {
            string[] head = lines[0].Substring(1).Split(' ');
            Object asset;
            switch (head[0])
            {
                case "AssetBundleManifest":
                    AssetBundleManifest manifest = new AssetBundleManifest();
                    foreach (string line in lines.Skip(1))
                    {
                        string[] parts = line.Split(':');
                        manifest.dependencies[parts[0].Trim()] = parts[1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    }
                    asset = manifest;
                    break;
                case "RuntimeAnimatorController":
                    asset = new RuntimeAnimatorController();
                    break;
                case "AudioClip":
                    asset = new AudioClip();
                    break;
                case "Texture2D":
                    asset = new Texture2D();
                    break;
                default:
                    throw new FormatException("Unknown asset type " + head[0]);
            }
            asset.name = head.Length > 1 ? head[1] : head[0];
            return asset;
        }

        static List<string> Tokenize(string line)
        {
            List<string> tokens = new List<string>();
            if (line.StartsWith("\""))
            {
                int end = line.IndexOf('"', 1);
                tokens.Add(line.Substring(1, end - 1));
                line = line.Substring(end + 1);
            }
            tokens.AddRange(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            return tokens;
        }

        static void Apply(GameObject go, string token)
        {
            int eq = token.IndexOf('=');
            if (eq < 0)
            {
                go.AddComponentSilently(ResolveType(token));
                return;
            }
            string key = token.Substring(0, eq);
            string value = token.Substring(eq + 1);
            switch (key)
            {
                case "pos":
                    go.transform.localPosition = ParseVector(value);
                    break;
                case "layer":
                    go.layer = LayerMask.NameToLayer(value);
                    break;
                case "active":
                    go.SetActiveSilently(bool.Parse(value));
                    break;
                case "center":
                    go.GetComponent<BoxCollider>().center = ParseVector(value);
                    break;
                case "size":
                    go.GetComponent<BoxCollider>().size = ParseVector(value);
                    break;
                default:
                    throw new FormatException("Unknown key " + key);
            }
        }

        static Vector3 ParseVector(string value)
        {
            float[] v = value.Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            return new Vector3(v[0], v[1], v[2]);
        }

        static Type ResolveType(string name)
        {
            // The game's scripts are compiled into Assembly-CSharp, as Unity names that assembly.
            AssemblyLoadContext context = AssemblyLoadContext.GetLoadContext(typeof(Object).Assembly);
            context.LoadFromAssemblyName(new AssemblyName("Assembly-CSharp"));
            foreach (Assembly assembly in context.Assemblies)
            {
                foreach (string candidate in new[] { name, "UnityEngine." + name, "UnityEngine.UI." + name })
                {
                    Type type = assembly.GetType(candidate);
                    if (type != null && typeof(Component).IsAssignableFrom(type))
                    {
                        return type;
                    }
                }
            }
            throw new FormatException("Unknown component type " + name);
        }
    }
}
