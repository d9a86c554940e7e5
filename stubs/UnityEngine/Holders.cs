// Stand-in for the Unity engine: rendering, particle, audio, animation and GUI types as plain state holders.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
        Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();

        public Material() { }
        public Material(Material source)
        {
            name = source.name;
            renderQueue = source.renderQueue;
            offsets = new Dictionary<string, Vector2>(source.offsets);
            scales = new Dictionary<string, Vector2>(source.scales);
        }

        public int renderQueue { get; set; } = 2000;

        public Vector2 GetTextureOffset(string propertyName) { Vector2 v; return offsets.TryGetValue(propertyName, out v) ? v : Vector2.zero; }
        public void SetTextureOffset(string propertyName, Vector2 value) { offsets[propertyName] = value; }
        public Vector2 GetTextureScale(string propertyName) { Vector2 v; return scales.TryGetValue(propertyName, out v) ? v : Vector2.one; }
        public void SetTextureScale(string propertyName, Vector2 value) { scales[propertyName] = value; }
    }

    public class Renderer : Component
    {
        Material[] _shared = { new Material() };
        bool instanced;

        internal override void OnCloned() { _shared = (Material[])_shared.Clone(); instanced = false; }

        /// <summary>
        /// Returns the live array, so setting an element changes the renderer; Unity returns a
        /// copy, which takes effect only when assigned back.
        /// </summary>
        public Material[] sharedMaterials { get { return _shared; } set { _shared = value ?? new Material[0]; } }
        public Material sharedMaterial { get { return _shared.Length > 0 ? _shared[0] : null; } set { if (_shared.Length == 0) _shared = new Material[1]; _shared[0] = value; } }

        // As in Unity, reading materials gives this renderer its own copies of the shared materials.
        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    instanced = true;
                    _shared = (Material[])_shared.Clone();
                    for (int i = 0; i < _shared.Length; i++)
                        if (_shared[i] != null) _shared[i] = new Material(_shared[i]);
                }
                return _shared;
            }
            set { _shared = value ?? new Material[0]; instanced = true; }
        }

        public Material material
        {
            get { Material[] m = materials; return m.Length > 0 ? m[0] : null; }
            set { instanced = true; sharedMaterial = value; }
        }
    }

    public class Mesh : Object
    {
        Vector2[] _uv = new Vector2[0];
        public Vector2[] uv { get { return (Vector2[])_uv.Clone(); } set { _uv = value == null ? new Vector2[0] : (Vector2[])value.Clone(); } }
    }

    public class MeshFilter : Component
    {
        bool instanced;
        public Mesh sharedMesh { get; set; }

        internal override void OnCloned() { instanced = false; }

        public Mesh mesh
        {
            get
            {
                if (!instanced)
                {
                    instanced = true;
                    Mesh copy = new Mesh();
                    if (sharedMesh != null) { copy.name = sharedMesh.name; copy.uv = sharedMesh.uv; }
                    sharedMesh = copy;
                }
                return sharedMesh;
            }
            set { sharedMesh = value; instanced = true; }
        }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public float time { get; set; }
        public float duration { get; set; } = 5f;
        public float startDelay { get; set; }
        public float startLifetime { get; set; } = 5f;
        public float startSpeed { get; set; } = 5f;
        public float startSize { get; set; } = 1f;
        public float startRotation { get; set; }
        public Color startColor { get; set; } = new Color(1, 1, 1, 1);

        /// <summary>
        /// These only set the isPlaying flag, and time never advances with frames, unlike a playing
        /// Unity particle system.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }

        public void Simulate(float t, bool withChildren, bool restart)
        {
            if (restart) time = 0;
            time += t;
        }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying never turns false again, even without a clip; in Unity it turns false once the
        /// clip ends.
        /// </summary>
        public void Play() { isPlaying = true; }
    }

    public class Animator : Behaviour { }

    public struct AnimatorStateInfo { }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash) { }
        public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash) { }
    }

    public static class GUILayout
    {
        public static void Label(string text) { EngineHost.Gui.Add("Label:" + text); }
        /// <summary>
        /// Returns true on every call whose text equals GuiClick, frame after frame; Unity's Button
        /// returns true only for the click event.
        /// </summary>
        public static bool Button(string text) { EngineHost.Gui.Add("Button:" + text); return text == EngineHost.GuiClick; }
        public static void BeginHorizontal() { EngineHost.Gui.Add("BeginHorizontal"); }
        public static void EndHorizontal() { EngineHost.Gui.Add("EndHorizontal"); }
    }
}
