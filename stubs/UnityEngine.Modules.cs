// Stand-in for the Unity modules the game's scripts call (UnityEngine and its UI, Events and
// SceneManagement namespaces): input, camera, 2D picking, a silent audio device that writes what
// would sound, plain value holders for renderers and UI, UnityEvent and scene loading.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode { Escape }

    /// <summary>
    /// What the host set for this frame; cleared when the frame ends.
    /// </summary>
    public static class Input
    {
        static readonly HashSet<int> buttonsDown = new HashSet<int>();
        static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();

        public static Vector3 mousePosition;

        public static bool GetMouseButtonDown(int button) => buttonsDown.Contains(button);

        public static bool GetKeyUp(KeyCode key) => keysUp.Contains(key);

        public static void Click(Vector3 screenPoint, int button = 0)
        {
            mousePosition = screenPoint;
            buttonsDown.Add(button);
        }

        public static void ReleaseKey(KeyCode key) => keysUp.Add(key);

        internal static void Clear()
        {
            buttonsDown.Clear();
            keysUp.Clear();
        }
    }

    public struct Ray
    {
        public Vector3 origin;
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;

        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public class Camera : Behaviour
    {
        public static Camera main => GameObject.all.Where(go => go.activeInHierarchy).Select(go => go.GetComponent<Camera>()).FirstOrDefault(c => c != null);

        /// <summary>A screen point here is the world point under it.</summary>
        public Ray ScreenPointToRay(Vector3 position) => new Ray { origin = position };
    }

    /// <summary>A box of size around its object's position.</summary>
    public class Collider2D : Behaviour
    {
        public Vector2 size = new Vector2(1, 1);
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
    }

    public static class Physics2D
    {
        public static RaycastHit2D GetRayIntersection(Ray ray, float distance, int layerMask)
        {
            var hit = GameObject.all.Where(go => go.activeInHierarchy && (layerMask & (1 << go.layer)) != 0)
                .Select(go => go.GetComponent<Collider2D>())
                .FirstOrDefault(c => c != null && Math.Abs(ray.origin.x - c.transform.position.x) <= c.size.x / 2
                                               && Math.Abs(ray.origin.y - c.transform.position.y) <= c.size.y / 2);
            return new RaycastHit2D { collider = hit };
        }
    }

    public class AudioClip : Object
    {
    }

    /// <summary>
    /// A silent device: each Play, PlayOneShot and Stop writes one line to standard output.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            Console.WriteLine($"[sound] {name} plays {clip?.name} at volume {volume:0.##}");
        }

        public void Stop()
        {
            isPlaying = false;
            Console.WriteLine($"[sound] {name} stops {clip?.name} at volume {volume:0.##}");
        }

        public void PlayOneShot(AudioClip clip, float volumeScale) =>
            Console.WriteLine($"[sound] {name} plays {clip.name} once at volume {volume * volumeScale:0.##}");
    }

    public class SpriteRenderer : Component
    {
        public int sortingOrder;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
    }

    public class LineRenderer : Component
    {
    }

    public class AnimationCurve
    {
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) => new AnimationCurve();
    }

    public class Gradient
    {
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public float fillAmount = 1;
    }

    public class Slider : Behaviour
    {
        public float value;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void RemoveAllListeners() => listeners.Clear();

        public void Invoke()
        {
            foreach (var listener in listeners.ToList()) listener();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        static string active;

        /// <summary>The host's code that builds a scene by its name.</summary>
        public static Action<string> loader;

        public static Scene GetActiveScene() => new Scene { name = active };

        /// <summary>
        /// Destroys every object that DontDestroyOnLoad does not keep, then builds the scene.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            foreach (var go in GameObject.all.Where(go => go.transform.parent == null && !go.keepOnLoad).ToList())
                Object.Destroy(go);
            active = sceneName;
            loader(sceneName);
        }
    }
}
