// Stand-in for Unity 4's engine (UnityEngine): Component, Behaviour, MonoBehaviour (with coroutines), Transform
// and the engine's components the scripts use (AudioSource, Renderer, MeshFilter, Collider, Camera, Animation,
// ParticleSystem). Nothing is drawn or heard: sounds and animations that play are printed as one line each.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized]
        private GameObject owner;

        internal void Attach(GameObject go)
        {
            owner = go;
            go.components.Add(this);
        }

        public GameObject gameObject => owner;

        public Transform transform => (object)owner == null ? null : owner.transform;

        public override string name
        {
            get { return (object)owner == null ? base.name : owner.name; }
            set
            {
                if ((object)owner == null)
                {
                    base.name = value;
                }
                else
                {
                    owner.name = value;
                }
            }
        }

        public T GetComponent<T>() => owner.GetComponent<T>();
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);

        public AudioSource audio => owner.audio;
        public Renderer renderer => owner.renderer;
        public Collider collider => owner.collider;
    }

    public class Behaviour : Component
    {
        private bool enabledFlag = true;

        /// <summary>Setting it on a behaviour of an active object runs OnEnable or OnDisable.</summary>
        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag != value)
                {
                    enabledFlag = value;
                    (this as MonoBehaviour)?.Refresh();
                }
            }
        }

        internal void SetEnabledFlag(bool value)
        {
            enabledFlag = value;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal bool enabledCalled;

        /// <summary>Enabled, awake and on an active object: it gets Start, Update and OnGUI.</summary>
        internal bool Live => !destroyed && awoken && enabled && gameObject.activeInHierarchy;

        // Runs OnEnable or OnDisable when the behaviour's live state changed.
        internal void Refresh()
        {
            bool live = Live;
            if (live && !enabledCalled)
            {
                enabledCalled = true;
                Messages.Call(this, "OnEnable");
            }
            else if (!live && enabledCalled)
            {
                enabledCalled = false;
                Messages.Call(this, "OnDisable");
            }
        }

        internal void EnsureStarted()
        {
            if (!started)
            {
                started = true;
                if (Messages.Call(this, "Start") is IEnumerator routine)
                {
                    StartCoroutine(routine);
                }
            }
        }

        /// <summary>Runs the routine's first step at once, then a step each frame (yield null: the next frame; a
        /// yielded IEnumerator runs to its end first; a yielded Coroutine or WaitForSeconds is waited for).</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new ArgumentNullException("routine");
            }
            var co = new Coroutine(this, routine);
            Scene.Coroutines.Add(co);
            co.Step();
            return co;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly int frame;
        internal bool done;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private Coroutine waitFor;
        private float resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            frame = Time.frameCount;
            stack.Push(routine);
        }

        /// <summary>Whether the frame loop should step it now (it dies with its object or when inactive).</summary>
        internal bool Due
        {
            get
            {
                if (!done && (owner == null || !owner.gameObject.activeInHierarchy))
                {
                    done = true;
                }
                return !done && frame < Time.frameCount && (waitFor == null || waitFor.done) && Time.time >= resumeAt - 1e-4f;
            }
        }

        internal void Step()
        {
            waitFor = null;
            try
            {
                while (!done)
                {
                    if (stack.Count == 0)
                    {
                        done = true;
                        return;
                    }
                    IEnumerator top = stack.Peek();
                    if (!top.MoveNext())
                    {
                        stack.Pop();
                        continue;
                    }
                    object yielded = top.Current;
                    if (yielded is IEnumerator nested)
                    {
                        stack.Push(nested);
                        continue;
                    }
                    if (yielded is Coroutine other)
                    {
                        waitFor = other;
                    }
                    else if (yielded is WaitForSeconds wait)
                    {
                        resumeAt = Time.time + wait.seconds;
                    }
                    return;
                }
            }
            catch
            {
                // Here an exception ends the coroutine and is rethrown to whatever stepped it,
                // including StartCoroutine on the first step; Unity instead logs the exception,
                // ends that coroutine and lets the caller carry on.
                done = true;
                throw;
            }
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        internal Transform()
        {
        }

        /// <summary>Setting it reparents and keeps the world position and rotation.</summary>
        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            if (!(newParent is null) && newParent.destroyed)
            {
                newParent = null;
            }
            for (Transform t = newParent; !(t is null); t = t.parentTransform)
            {
                if (ReferenceEquals(t, this))
                {
                    return;
                }
            }
            Vector3 p = position;
            Quaternion r = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            parentTransform?.children.Add(this);
            if (worldPositionStays)
            {
                position = p;
                rotation = r;
            }
            Scene.RefreshTree(gameObject);
        }

        public Vector3 localPosition { get; set; } = Vector3.zero;

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 lossyScale => parentTransform is null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        public Vector3 position
        {
            get { return parentTransform is null ? localPosition : parentTransform.TransformPoint(localPosition); }
            set { localPosition = parentTransform is null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTransform is null ? localRotation : parentTransform.rotation * localRotation; }
            set { localRotation = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            return position + rotation * Vector3.Scale(lossyScale, p);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 d = Quaternion.Inverse(rotation) * (p - position);
            Vector3 s = lossyScale;
            return new Vector3(s.x == 0 ? 0 : d.x / s.x, s.y == 0 ? 0 : d.y / s.y, s.z == 0 ? 0 : d.z / s.z);
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        /// <summary>A child by name, active or not; '/' separates the names of a path.</summary>
        public Transform Find(string name)
        {
            Transform t = this;
            foreach (string part in name.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t is null)
                {
                    return null;
                }
            }
            return t;
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }
    }

    public class AudioSource : Behaviour
    {
        /// <summary>Prints "sound: (clip name)".</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1)
        {
            // volumeScale is ignored in this stub, whereas Unity scales the one-shot's volume by
            // it.
            if (clip != null)
            {
                Host.Print("sound: " + clip.name);
            }
        }
    }

    public class Renderer : Component
    {
        private Material[] shared = { new Material() };

        [NonSerialized]
        private bool instanced;

        /// <summary>As Unity: the renderer's own copy of its first material (made on first use).</summary>
        public Material material
        {
            get { return materials.FirstOrDefault(); }
        }

        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    instanced = true;
                    shared = shared.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
                }
                return (Material[])shared.Clone();
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; } = new Mesh();

        public Mesh mesh
        {
            // This stub returns the shared mesh itself, so changes made through mesh reach every
            // filter sharing it; Unity's getter instead gives the filter its own copy of the
            // shared mesh on first use.
            get { return sharedMesh; }
            set { sharedMesh = value; }
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MeshCollider : Collider
    {
    }

    public class Camera : Behaviour
    {
        public float fov { get; set; } = 60;

        /// <summary>A plain perspective projection onto the 1024x768 screen (origin bottom-left; z = depth).</summary>
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float depth = Math.Abs(local.z) < 1e-6f ? 1e-6f : local.z;
            float h = Mathf.Tan(fov * Mathf.Deg2Rad / 2);
            float aspect = (float)Screen.width / Screen.height;
            float sx = local.x / (depth * h * aspect);
            float sy = local.y / (depth * h);
            return new Vector3((sx + 1) / 2 * Screen.width, (sy + 1) / 2 * Screen.height, local.z);
        }
    }

    public class Animation : Behaviour
    {
        [NonSerialized]
        private readonly HashSet<string> playing = new HashSet<string>();

        /// <summary>Prints "animation: (name)" when the clip was not playing already.</summary>
        public bool Play(string animation)
        {
            if (!playing.Contains(animation))
            {
                Host.Print("animation: " + animation);
            }
            playing.Clear();
            playing.Add(animation);
            // This stub always returns true, whatever the name; Unity returns false when the
            // object has no clip of that name to play.
            return true;
        }

        public void Stop()
        {
            playing.Clear();
        }

        /// <summary>
        /// Does nothing in this stub, unlike Unity, which sets every animation's time back to the
        /// start.
        /// </summary>
        public void Rewind()
        {
        }
    }

    public class ParticleSystem : Component
    {
        public float startDelay { get; set; }

        /// <summary>
        /// Does nothing in this stub, unlike Unity, which removes all of the system's live
        /// particles.
        /// </summary>
        public void Clear()
        {
        }
    }
}
