// Stands in for Unity's UnityEngine.GameObject: components, activation, tag and layer.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_DontDestroyOnLoad;
        internal bool m_IsPrefabAsset;
        string m_Tag = "Untagged";
        int m_Layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool register)
        {
            this.name = name;
            m_Transform = (Transform)Engine.CreateComponent(this, typeof(Transform));
            m_Components.Add(m_Transform);
            if (register) Engine.Register(this);
        }

        public GameObject gameObject => this;
        public Transform transform => m_Transform;
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed) return false;
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                    if (!t.m_GameObject.m_ActiveSelf || t.m_GameObject.m_IsPrefabAsset) return false;
                return true;
            }
        }
        public bool isStatic { get; set; }
        /// <summary>
        /// Any string is accepted and null becomes Untagged. Unity instead rejects a tag that is
        /// not defined in the Tag Manager.
        /// </summary>
        public string tag { get => m_Tag; set => m_Tag = value ?? "Untagged"; }
        public int layer
        {
            get => m_Layer;
            set
            {
                if (value < 0 || value > 31)
                {
                    Debug.LogError("A game object can only be in one layer. The layer needs to be in the range [0...31]");
                    return;
                }
                m_Layer = value;
            }
        }
        /// <summary>
        /// This is a plain string comparison. Unity logs an error for a tag that is not defined,
        /// while this stub just returns false.
        /// </summary>
        public bool CompareTag(string tag) => m_Tag == tag;

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            bool now = activeInHierarchy;
            if (was != now) Engine.HierarchyActiveChanged(this, now);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType) => Engine.AddComponent(this, componentType);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public Component GetComponent(string type)
        {
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
            return null;
        }
        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null && (!(component is Object o) || o);
        }
        public T[] GetComponents<T>() => GetComponentsList<T>(this, false, false, true).ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponentsList<T>(this, false, false, true)); }
        public Component[] GetComponents(Type type) => Engine.Cast<Component>(GetComponentsList<object>(this, false, false, true), type);

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var list = GetComponentsList<T>(this, true, false, includeInactive, true);
            return list.Count > 0 ? list[0] : default;
        }
        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            foreach (object o in GetComponentsList<object>(this, true, false, includeInactive))
                if (type.IsInstanceOfType(o)) return (Component)o;
            return null;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => GetComponentsList<T>(this, true, false, includeInactive).ToArray();
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsList<T>(this, true, false, includeInactive));
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            var list = GetComponentsList<T>(this, false, true, includeInactive, true);
            return list.Count > 0 ? list[0] : default;
        }
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive) => GetComponentsList<T>(this, false, true, includeInactive).ToArray();
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsList<T>(this, false, true, includeInactive));
        }

        /// <summary>Components of this object (and its children depth first, or its parents), skipping inactive objects unless asked.</summary>
        internal static List<T> GetComponentsList<T>(GameObject root, bool children, bool parents, bool includeInactive, bool firstOnly = false)
        {
            var results = new List<T>();
            void Visit(GameObject go)
            {
                if (firstOnly && results.Count > 0) return;
                if (includeInactive || go.activeInHierarchy)
                {
                    foreach (Component c in go.m_Components)
                    {
                        if (!c.m_Destroyed && c is T t)
                        {
                            results.Add(t);
                            if (firstOnly) return;
                        }
                    }
                }
                if (children)
                    foreach (Transform child in go.m_Transform.m_Children.ToArray())
                        Visit(child.m_GameObject);
            }
            if (parents)
            {
                for (Transform t = root.m_Transform; t != null; t = t.m_Parent)
                {
                    Visit(t.m_GameObject);
                    if (firstOnly && results.Count > 0) break;
                }
            }
            else Visit(root);
            return results;
        }
    }
}
