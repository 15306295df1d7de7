// Stand-in for Unity 4's engine (UnityEngine): GameObject, and the scene it lives in (the objects in creation
// order, the lifecycle messages Awake/OnEnable/OnDisable/OnDestroy, SendMessage, Destroy and Instantiate).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private readonly Transform ownTransform;
        private bool activeFlag = true;

        public GameObject(string name)
        {
            this.name = name;
            ownTransform = new Transform();
            ownTransform.Attach(this);
            Scene.Objects.Add(this);
        }

        public Transform transform => ownTransform;

        public bool activeSelf => activeFlag;

        public bool activeInHierarchy => activeFlag && ((object)ownTransform.parentTransform == null || ownTransform.parentTransform.gameObject.activeInHierarchy);

        /// <summary>Unity 4's deprecated flag: reads activeInHierarchy, setting it is SetActive.</summary>
        public bool active
        {
            get { return activeInHierarchy; }
            set { SetActive(value); }
        }

        public void SetActive(bool value)
        {
            if (activeFlag != value)
            {
                activeFlag = value;
                Scene.RefreshTree(this);
            }
        }

        internal void SetActiveFlag(bool value)
        {
            activeFlag = value;
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component[] GetComponents(Type type)
        {
            return components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();
        }

        public T[] GetComponents<T>()
        {
            return GetComponents(typeof(T)).Cast<T>().ToArray();
        }

        /// <summary>The components of the type on this object and its descendants, depth first, self first
        /// (only objects active in the hierarchy unless includeInactive).</summary>
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var found = new List<Component>();
            CollectInChildren(this, type, includeInactive, found);
            return found.ToArray();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        }

        public Component GetComponentInChildren(Type type)
        {
            return GetComponentsInChildren(type).FirstOrDefault();
        }

        public T GetComponentInChildren<T>()
        {
            return (T)(object)GetComponentInChildren(typeof(T));
        }

        private static void CollectInChildren(GameObject go, Type type, bool includeInactive, List<Component> found)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            found.AddRange(go.GetComponents(type));
            foreach (Transform child in go.ownTransform.children.ToArray())
            {
                CollectInChildren(child.gameObject, type, includeInactive, found);
            }
        }

        /// <summary>Adds the component, after the ones its [RequireComponent] attributes ask for.</summary>
        public Component AddComponent(Type type)
        {
            if (destroyed)
            {
                return null;
            }
            if (type == typeof(Transform))
            {
                return ownTransform;
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type required in rc.Types)
                {
                    if (!required.IsAbstract && GetComponent(required) == null)
                    {
                        AddComponent(required);
                    }
                }
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            if (c is MonoBehaviour b)
            {
                Scene.Behaviours.Add(b);
                Scene.Begin(new[] { b });
            }
            return c;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        /// <summary>Calls the method (any visibility, no parameter or one) on every MonoBehaviour of this
        /// object, disabled ones too, as Unity does. Inactive objects get no messages.</summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (destroyed || !activeInHierarchy)
            {
                return;
            }
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour b && !b.destroyed && Messages.Send(b, methodName, value))
                {
                    received = true;
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Host.Print("error: SendMessage " + methodName + " has no receiver!");
            }
        }

        /// <summary>An active object by name; a name with '/' is a path from a root object.</summary>
        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (GameObject root in Scene.Objects.ToArray())
                {
                    if (!root.destroyed && (object)root.transform.parentTransform == null && root.name == parts[0])
                    {
                        Transform t = parts.Length > 1 ? root.transform.Find(parts[1]) : root.transform;
                        if ((object)t != null && t.gameObject.activeInHierarchy)
                        {
                            return t.gameObject;
                        }
                    }
                }
                return null;
            }
            return Scene.Objects.FirstOrDefault(o => !o.destroyed && o.name == name && o.activeInHierarchy);
        }

        public AudioSource audio => GetComponent<AudioSource>();
        public Renderer renderer => GetComponent<Renderer>();
        public Animation animation => GetComponent<Animation>();
        public Collider collider => GetComponent<Collider>();

        /// <summary>Samples the clip on this object: there is no animated pose here, so it does nothing.</summary>
        public void SampleAnimation(AnimationClip clip, float time)
        {
        }
    }

    /// <summary>The engine's scene: every object in creation order and the behaviours' lifecycle.</summary>
    internal static class Scene
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly List<MonoBehaviour> pending = new List<MonoBehaviour>();

        /// <summary>True while a level is built: new behaviours wait for EndBuild to get Awake/OnEnable.</summary>
        internal static bool Building;

        internal static void Begin(IEnumerable<MonoBehaviour> created)
        {
            if (Building)
            {
                pending.AddRange(created);
                return;
            }
            foreach (MonoBehaviour b in created.ToArray())
            {
                Wake(b);
            }
        }

        internal static void EndBuild()
        {
            Building = false;
            try
            {
                for (int i = 0; i < pending.Count; i++)
                {
                    Wake(pending[i]);
                }
            }
            finally
            {
                pending.Clear();
            }
        }

        private static void Wake(MonoBehaviour b)
        {
            if (b.destroyed || b.awoken)
            {
                return;
            }
            b.awoken = true;
            Messages.Call(b, "Awake");
            b.Refresh();
        }

        internal static void RefreshTree(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                (c as MonoBehaviour)?.Refresh();
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                RefreshTree(child.gameObject);
            }
        }

        internal static IEnumerable<Object> FindObjects(Type type)
        {
            foreach (GameObject go in Objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                }
                foreach (Component c in go.GetComponents(type))
                {
                    yield return c;
                }
            }
        }

        internal static void DestroyAll()
        {
            // OnDestroy may make objects too: a few passes, then whatever is left goes without messages.
            for (int pass = 0; pass < 10 && Objects.Count > 0; pass++)
            {
                foreach (GameObject go in Objects.ToArray())
                {
                    if ((object)go.transform.parentTransform == null)
                    {
                        Destroy(go);
                    }
                }
            }
            foreach (GameObject go in Objects)
            {
                go.destroyed = true;
                go.components.ForEach(c => c.destroyed = true);
            }
            Objects.Clear();
            Behaviours.Clear();
            Coroutines.Clear();
            pending.Clear();
        }

        internal static void Destroy(Object obj)
        {
            if (obj is GameObject go)
            {
                DestroyObject(go);
            }
            else if (obj is Transform)
            {
                Host.Print("error: Destroying the transform component is not allowed.");
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
            }
            else
            {
                obj.destroyed = true;
                if (obj is ScriptableObject)
                {
                    Messages.Call(obj, "OnDisable");
                    Messages.Call(obj, "OnDestroy");
                }
            }
        }

        private static void DestroyObject(GameObject go)
        {
            if (go.destroyed)
            {
                return;
            }
            go.destroyed = true;
            foreach (Transform child in go.transform.children.ToArray())
            {
                DestroyObject(child.gameObject);
            }
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is Transform))
                {
                    DestroyComponent(c);
                }
            }
            go.transform.destroyed = true;
            Transform parent = go.transform.parentTransform;
            if ((object)parent != null)
            {
                parent.children.Remove(go.transform);
                go.transform.parentTransform = null;
            }
            Objects.Remove(go);
        }

        private static void DestroyComponent(Component c)
        {
            if (c.destroyed)
            {
                return;
            }
            c.destroyed = true;
            if (c is MonoBehaviour b)
            {
                pending.Remove(b);
                if (b.enabledCalled)
                {
                    b.enabledCalled = false;
                    Messages.Call(b, "OnDisable");
                }
                if (b.awoken)
                {
                    Messages.Call(b, "OnDestroy");
                }
                Behaviours.Remove(b);
            }
            c.gameObject.components.Remove(c);
        }

        internal static Object Instantiate(Object original)
        {
            if (original is GameObject go)
            {
                return CloneHierarchy(go, new Dictionary<object, object>(ReferenceComparer.Instance));
            }
            if (original is Component component)
            {
                var map = new Dictionary<object, object>(ReferenceComparer.Instance);
                CloneHierarchy(component.gameObject, map);
                return (Object)map[component];
            }
            Object copy = original.ShallowCopy();
            copy.destroyed = false;
            copy.name = original.name + "(Clone)";
            if (copy is ScriptableObject)
            {
                Messages.Call(copy, "Awake");
                Messages.Call(copy, "OnEnable");
            }
            return copy;
        }

        // Copies the object with its children and components; fields are copied memberwise (arrays, lists and
        // [Serializable] classes as copies), references into the copied hierarchy point to the copies.
        private static GameObject CloneHierarchy(GameObject root, Dictionary<object, object> map)
        {
            var objects = new List<KeyValuePair<GameObject, GameObject>>();
            GameObject copy = CloneObjects(root, null, map, objects);
            copy.name = root.name + "(Clone)";
            copy.transform.localPosition = root.transform.position;
            copy.transform.localRotation = root.transform.rotation;

            var created = new List<KeyValuePair<Component, Component>>();
            foreach (var pair in objects)
            {
                foreach (Component c in pair.Key.components.ToArray())
                {
                    if (c is Transform || c.destroyed)
                    {
                        continue;
                    }
                    var componentCopy = (Component)Activator.CreateInstance(c.GetType(), true);
                    componentCopy.Attach(pair.Value);
                    map[c] = componentCopy;
                    created.Add(new KeyValuePair<Component, Component>(c, componentCopy));
                }
            }
            foreach (var pair in created)
            {
                CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map);
                if (pair.Key is Behaviour b)
                {
                    ((Behaviour)pair.Value).SetEnabledFlag(b.enabled);
                }
            }
            var behaviours = created.Select(p => p.Value).OfType<MonoBehaviour>().ToList();
            Behaviours.AddRange(behaviours);
            Begin(behaviours);
            return copy;
        }

        private static GameObject CloneObjects(GameObject source, Transform parent, Dictionary<object, object> map, List<KeyValuePair<GameObject, GameObject>> objects)
        {
            var copy = new GameObject(source.name);
            copy.SetActiveFlag(source.activeSelf);
            copy.hideFlags = source.hideFlags;
            map[source] = copy;
            map[source.transform] = copy.transform;
            objects.Add(new KeyValuePair<GameObject, GameObject>(source, copy));
            if ((object)parent != null)
            {
                copy.transform.parentTransform = parent;
                parent.children.Add(copy.transform);
            }
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Transform child in source.transform.children.ToArray())
            {
                CloneObjects(child.gameObject, copy.transform, map, objects);
            }
            return copy;
        }

        private static void CopyFields(object source, object target, Type type, Dictionary<object, object> map)
        {
            for (Type t = type; t != null && t.Assembly != typeof(Object).Assembly && t != typeof(object); t = t.BaseType)
            {
                CopyDeclaredFields(source, target, t, map);
            }
            // The engine's own components (Renderer, Camera...) keep their settings in fields of their own.
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                if (t.Assembly == typeof(Object).Assembly)
                {
                    CopyDeclaredFields(source, target, t, map);
                }
            }
        }

        private static void CopyDeclaredFields(object source, object target, Type t, Dictionary<object, object> map)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (FieldInfo f in t.GetFields(flags))
            {
                // Every field without [NonSerialized] is copied, private and readonly ones too, so
                // private state carries over to the clone; Unity's Instantiate copies only the
                // fields its serializer handles (public or [SerializeField], not readonly), and
                // the clone's other fields keep the values its constructor and field initializers
                // give them.
                if (!f.IsNotSerialized)
                {
                    f.SetValue(target, CopyValue(f.GetValue(source), map));
                }
            }
        }

        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            // A null field stays null here; Unity 4's serializer instead puts a new instance into
            // a null field of a [Serializable] class type.
            if (value == null)
            {
                return null;
            }
            // A value met a second time maps to the one copy made for it, so shared references
            // stay shared in the clone; Unity 4's serializer writes plain [Serializable] classes
            // inline, so each field that referred to the same instance gets its own copy.
            if (map.TryGetValue(value, out object mapped))
            {
                return mapped;
            }
            if (value is Object || value is string || value is Delegate)
            {
                return value;
            }
            Type t = value.GetType();
            if (t.IsValueType)
            {
                return value;
            }
            if (t.IsArray)
            {
                var source = (Array)value;
                var copy = Array.CreateInstance(t.GetElementType(), source.Length);
                map[value] = copy;
                for (int i = 0; i < source.Length; i++)
                {
                    copy.SetValue(CopyValue(source.GetValue(i), map), i);
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(t);
                map[value] = copy;
                foreach (object item in (IList)value)
                {
                    copy.Add(CopyValue(item, map));
                }
                return copy;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly)
            {
                object copy = Activator.CreateInstance(t, true);
                map[value] = copy;
                CopyFields(value, copy, t, map);
                return copy;
            }
            // Any other class, such as a Dictionary or a type without [Serializable], is passed on
            // as the same instance shared by original and clone; Unity does not serialize these,
            // so its clone gets them as its constructor and field initializers leave them.
            return value;
        }

        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            internal static readonly ReferenceComparer Instance = new ReferenceComparer();

            public new bool Equals(object a, object b)
            {
                return ReferenceEquals(a, b);
            }

            public int GetHashCode(object o)
            {
                return RuntimeHelpers.GetHashCode(o);
            }
        }
    }

    /// <summary>Finds and calls the scripts' message methods by name, of any visibility.</summary>
    internal static class Messages
    {
        private static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> cache = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();

        // The methods of that name with no parameter or one, most derived first.
        private static MethodInfo[] Methods(Type type, string name)
        {
            if (!cache.TryGetValue(type, out var byName))
            {
                cache[type] = byName = new Dictionary<string, MethodInfo[]>();
            }
            if (!byName.TryGetValue(name, out var methods))
            {
                var found = new List<MethodInfo>();
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (Type t = type; t != null && t.Assembly != typeof(Object).Assembly && t != typeof(object); t = t.BaseType)
                {
                    found.AddRange(t.GetMethods(flags).Where(m => m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1));
                }
                byName[name] = methods = found.ToArray();
            }
            return methods;
        }

        internal static object Call(object target, string name)
        {
            MethodInfo m = Methods(target.GetType(), name).FirstOrDefault(x => x.GetParameters().Length == 0);
            return m == null ? null : Invoke(m, target, null);
        }

        /// <summary>SendMessage to one behaviour: a method taking the value, else one taking nothing.</summary>
        internal static bool Send(object target, string name, object value)
        {
            MethodInfo[] methods = Methods(target.GetType(), name);
            MethodInfo none = methods.FirstOrDefault(x => x.GetParameters().Length == 0);
            MethodInfo one = methods.FirstOrDefault(x => x.GetParameters().Length == 1 &&
                (value == null ? !x.GetParameters()[0].ParameterType.IsValueType : x.GetParameters()[0].ParameterType.IsInstanceOfType(value)));
            if (value != null && one != null)
            {
                Invoke(one, target, new[] { value });
            }
            else if (none != null)
            {
                Invoke(none, target, null);
            }
            else if (one != null)
            {
                Invoke(one, target, new object[] { null });
            }
            else
            {
                return false;
            }
            return true;
        }

        internal static object Invoke(MethodInfo m, object target, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
