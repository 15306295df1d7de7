// Stand-in for Unity 4's engine (UnityEngine): Object (names, Destroy, Instantiate, FindObjectOfType(s), the
// "destroyed is null" comparison), ScriptableObject and the attributes and enums the scripts use.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private string objectName = "";

        [NonSerialized]
        internal bool destroyed;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public HideFlags hideFlags { get; set; }

        /// <summary>Destroys at once: a GameObject with its children and components, a component, or an asset.</summary>
        public static void Destroy(Object obj)
        {
            // Unlike Unity, which defers Destroy to the end of the frame, this stub removes the
            // object before Destroy returns.
            if (IsAlive(obj))
            {
                Scene.Destroy(obj);
            }
        }

        /// <summary>A copy of the object; a GameObject (or a component's GameObject) is copied whole.</summary>
        public static Object Instantiate(Object original)
        {
            if (!IsAlive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            return Scene.Instantiate(original);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        /// <summary>The first object of the type on an active GameObject (a GameObject or a component).</summary>
        public static Object FindObjectOfType(Type type)
        {
            return Scene.FindObjects(type).FirstOrDefault();
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            return Scene.FindObjects(type).ToArray();
        }

        internal Object ShallowCopy()
        {
            return (Object)MemberwiseClone();
        }

        internal static bool IsAlive(Object o)
        {
            return (object)o != null && !o.destroyed;
        }

        public static implicit operator bool(Object o)
        {
            return IsAlive(o);
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aliveA = IsAlive(a);
            bool aliveB = IsAlive(b);
            if (!aliveA || !aliveB)
            {
                return aliveA == aliveB;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            // Only the same reference is equal here. In Unity, Equals follows the == rules, so a
            // destroyed object also equals null.
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>As Unity: a new instance, whose Awake and OnEnable run at once.</summary>
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Messages.Call(so, "Awake");
            Messages.Call(so, "OnEnable");
            return so;
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }
    }

    public sealed class GUISkin : ScriptableObject
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public Type m_Type1;
        public Type m_Type2;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }

        internal IEnumerable<Type> Types
        {
            get { return new[] { m_Type0, m_Type1, m_Type2 }.Where(t => t != null); }
        }
    }

    [Flags]
    public enum HideFlags
    {
        HideAndDontSave = 13
    }

    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }
}
