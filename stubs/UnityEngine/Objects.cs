// Stand-in for the Unity engine: Object, GameObject, Component and Transform.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objName = "";
        public virtual string name { get { return objName; } set { objName = value; } }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (obj == null) return;
            if (t > 0) { Engine.invokes.Add(new Invocation { action = () => Destroy(obj), due = Engine.time + t }); return; }
            var go = obj as GameObject;
            if (go != null) Engine.DestroyObject(go);
            else if (obj is Component) Engine.DestroyComponent((Component)obj);
            else obj.destroyed = true;
        }

        /// <summary>Keeps the object's root (and everything under it) through scene loads.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
            // The root of a child object is kept here, while Unity accepts only root objects and
            // warns about any other.
            if (go != null) go.transform.root.gameObject.kept = true;
        }

        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) { return a ? b && ReferenceEquals(a, b) : !b; }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        /// <summary>
        /// Equality is by reference only, so a destroyed object does not equal null here, while
        /// Unity's Equals compares as its == operator does.
        /// </summary>
        public override bool Equals(object o) { return ReferenceEquals(this, o); }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal bool self = true, kept;
        readonly Transform tr;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            tr = new Transform();
            Engine.objects.Add(this);
            Engine.AddComponent(this, tr);
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform { get { return tr; } }
        public bool activeSelf { get { return self; } }
        public bool activeInHierarchy { get { return !destroyed && self && (tr.parent == null || tr.parent.gameObject.activeInHierarchy); } }
        /// <summary>
        /// Any string is accepted here, while Unity throws when the tag is not defined in its tag
        /// manager.
        /// </summary>
        public string tag = "Untagged";

        public void SetActive(bool value)
        {
            if (destroyed || self == value) return;
            if (value) { self = true; if (activeInHierarchy) Engine.Activate(this); }
            else { var tree = Engine.ActiveTree(this); self = false; Engine.Deactivate(tree); }
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            Engine.AddComponent(this, c);
            return c;
        }

        public T GetComponent<T>() { foreach (var c in comps) if (c is T) return (T)(object)c; return default(T); }
        public Component GetComponent(Type type) { foreach (var c in comps) if (type.IsInstanceOfType(c)) return c; return null; }
        public T[] GetComponents<T>() { return comps.OfType<T>().ToArray(); }

        /// <summary>The object, then its children depth first; inactive objects only with includeInactive (as Unity).</summary>
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy) return default(T);
            var c = GetComponent<T>();
            if (c != null) return c;
            foreach (var t in tr.children)
            {
                var r = t.gameObject.GetComponentInChildren<T>(includeInactive);
                if (r != null) return r;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var l = new List<T>();
            Gather(this, l, includeInactive);
            return l.ToArray();
        }
        static void Gather<T>(GameObject go, List<T> l, bool inactive)
        {
            if (!inactive && !go.activeInHierarchy) return;
            l.AddRange(go.comps.OfType<T>());
            foreach (var t in go.tr.children) Gather(t.gameObject, l, inactive);
        }

        /// <summary>An active object by name, in the loaded scene or among DontDestroyOnLoad objects.</summary>
        public static GameObject Find(string name)
        {
            foreach (var go in Engine.objects) if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }
    }

    public class Component : Object
    {
        internal bool awoken;
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        internal virtual bool IsOn { get { return true; } }
        internal virtual void EngineAwake() { }
        internal virtual void EngineEnable() { }
        internal virtual void EngineDisable() { }
        internal virtual void EngineDestroy() { }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentT;

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        /// <summary>
        /// This equals localRotation whatever the parent, while Unity combines the rotations of all
        /// parents.
        /// </summary>
        public Quaternion rotation { get { return localRotation; } set { localRotation = value; } }
        /// <summary>
        /// World position only adds up parents' local positions, ignoring their rotation and scale,
        /// which Unity applies.
        /// </summary>
        public Vector3 position
        {
            get { return parentT == null ? localPosition : parentT.position + localPosition; }
            set { localPosition = parentT == null ? value : value - parentT.position; }
        }

        public Transform parent { get { return parentT; } set { SetParent(value); } }
        public Transform root { get { var t = this; while (t.parentT != null) t = t.parentT; return t; } }

        public void SetParent(Transform p) { SetParent(p, true); }
        /// <summary>
        /// worldPositionStays is ignored: localPosition is kept, so the world position moves with
        /// the new parent, unlike Unity with true.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentT) return;
            for (var t = p; t != null; t = t.parentT)
                if (t == this) throw new InvalidOperationException("SetParent would make " + name + " its own ancestor");
            var go = gameObject;
            bool was = go.activeInHierarchy;
            var tree = was ? Engine.ActiveTree(go) : null;
            if (parentT != null) parentT.children.Remove(this);
            parentT = p;
            if (p != null) p.children.Add(this);
            bool now = go.activeInHierarchy;
            if (was && !now) Engine.Deactivate(tree);
            else if (!was && now) Engine.Activate(go);
        }

        /// <summary>A child by name, active or not ("a/b" walks down).</summary>
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }
        public Transform FindChild(string n) { return Find(n); }
    }
}
