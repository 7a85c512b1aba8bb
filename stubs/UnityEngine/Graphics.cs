// Stand-in for the Unity engine API, written from the game's calls: rendering, lighting, audio,
// animation, particles, gizmos and immediate-mode GUI. Nothing is drawn or heard; values the game
// reads back (materials, lightmaps, animator parameters, audio state) are stored.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
    }

    public class Material : Object
    {
        public Shader shader { get; } = new Shader();

        /// <summary>
        /// SetColor and SetTexture discard their values, unlike Unity, where a material keeps them
        /// for later reads and for rendering.
        /// </summary>
        public void SetColor(string name, Color value)
        {
        }

        public void SetTexture(string name, Texture value)
        {
        }
    }

    public class Mesh : Object
    {
        public Bounds bounds { get; internal set; }
    }

    public class MeshFilter : Component
    {
        Mesh _mesh;

        public Mesh mesh
        {
            get { return _mesh ?? (_mesh = new Mesh()); }
        }

        public Mesh sharedMesh
        {
            // sharedMesh is the same object as mesh here, whereas in Unity reading mesh gives a
            // per-filter copy that is distinct from the shared asset.
            get { return mesh; }
        }
    }

    public class Renderer : Component
    {
        Material[] _materials = new Material[0];

        public Material[] materials
        {
            get { return _materials; }
            set { _materials = value; }
        }

        public Material material
        {
            get
            {
                // The material getter returns the stored first material itself, unlike Unity,
                // where reading material gives the renderer its own copy.
                if (_materials.Length == 0)
                {
                    _materials = new[] { new Material() };
                }
                return _materials[0];
            }
        }

        public int lightmapIndex { get; set; } = -1;
        public Vector4 lightmapScaleOffset { get; set; }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class TrailRenderer : Renderer
    {
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture { get; set; }
    }

    public class Light : Behaviour
    {
        public Color color { get; set; }
    }

    public enum FogMode
    {
        Linear = 1,
        Exponential,
        ExponentialSquared
    }

    public class RenderSettings : Object
    {
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
        public static float ambientIntensity { get; set; }
        public static Color ambientLight { get; set; }
        public static Rendering.AmbientMode ambientMode { get; set; }
        public static Rendering.SphericalHarmonicsL2 ambientProbe { get; set; }
        public static Color ambientSkyColor { get; set; }
        public static Cubemap customReflection { get; set; }
        public static Rendering.DefaultReflectionMode defaultReflectionMode { get; set; }
        public static int defaultReflectionResolution { get; set; }
        public static float flareFadeSpeed { get; set; }
        public static float flareStrength { get; set; }
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static float fogDensity { get; set; }
        public static float fogEndDistance { get; set; }
        public static FogMode fogMode { get; set; }
        public static float fogStartDistance { get; set; }
        public static float haloStrength { get; set; }
        public static int reflectionBounces { get; set; }
        public static float reflectionIntensity { get; set; }
        public static Material skybox { get; set; }
    }

    public struct AnimatorStateInfo
    {
        public int fullPathHash { get; internal set; }
    }

    public enum AnimatorUpdateMode
    {
        Normal,
        AnimatePhysics,
        UnscaledTime
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();

        public float speed { get; set; } = 1f;
        public AnimatorUpdateMode updateMode { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        /// <summary>FNV-1a over the name: the same name always gives the same hash.</summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in name)
                {
                    hash = (hash ^ c) * 16777619;
                }
                return (int)hash;
            }
        }

        public void SetBool(string name, bool value) { _parameters[name] = value; }
        public void SetTrigger(string name) { _parameters[name] = true; }
        public void SetInteger(string name, int value) { _parameters[name] = value; }
        public void SetFloat(string name, float value) { _parameters[name] = value; }

        public float GetFloat(string name)
        {
            object value;
            return _parameters.TryGetValue(name, out value) && value is float ? (float)value : 0f;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            // Every layer reports a default state with hash zero, whatever the parameters, unlike
            // Unity, which reports the state playing on that layer.
            return new AnimatorStateInfo();
        }

        public void Rebind()
        {
            _parameters.Clear();
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool mute { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public void Play() { }
        public void Stop() { }
        public void Pause() { }
        public void UnPause() { }
    }

    public class ParticleSystem : Component
    {
        public void Play()
        {
        }

        public void Stop()
        {
        }
    }

    public class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public class GUI
    {
        /// <summary>
        /// Button always returns false and Toggle returns its input, so no immediate-mode click
        /// ever registers, unlike Unity.
        /// </summary>
        public static bool Button(Rect position, string text) { return false; }
        public static bool Toggle(Rect position, bool value, string text) { return value; }
        public static void Box(Rect position, string text) { }
        public static void Label(Rect position, string text) { }
    }

    public sealed class GUILayoutOption
    {
    }

    public class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }
    }
}

namespace UnityEngine.Rendering
{
    public enum AmbientMode
    {
        Skybox,
        Trilight,
        Flat = 3,
        Custom
    }

    public enum DefaultReflectionMode
    {
        Skybox,
        Custom
    }

    public struct SphericalHarmonicsL2
    {
    }
}
