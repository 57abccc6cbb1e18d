/*
 * Stands in for the Unity engine: a game object with its components and its place in the
 * hierarchy. Activating one wakes and enables its behaviours; deactivating disables them and stops
 * their coroutines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            // Every object here gets a RectTransform, while Unity gives a new GameObject a plain
            // Transform.
            components.Add(new RectTransform { gameObject = this });
            PlayerLoop.AddRoot(this);
        }

        public Transform transform
        {
            get { return (Transform)components[0]; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public SceneManagement.Scene scene
        {
            get { return new SceneManagement.Scene(!destroyed); }
        }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (active == value)
                return;
            List<GameObject> subtree = transform.Subtree().Select(t => t.gameObject).ToList();
            List<bool> before = subtree.Select(g => g.activeInHierarchy).ToList();
            active = value;
            for (int i = 0; i < subtree.Count; i++)
            {
                if (before[i] != subtree[i].activeInHierarchy)
                    subtree[i].OnHierarchyActiveChanged(!before[i]);
            }
        }

        internal void OnHierarchyActiveChanged(bool nowActive)
        {
            foreach (Behaviour behaviour in components.OfType<Behaviour>().ToList())
            {
                if (nowActive)
                    behaviour.Activate();
                else
                    behaviour.Deactivate();
            }
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault(c => !(c as Object).destroyed);
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        }

        public T[] GetComponents<T>()
        {
            return components.OfType<T>().Where(c => !(c as Object).destroyed).ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return transform.Subtree().Where(t => includeInactive || t.gameObject.activeInHierarchy).SelectMany(t => t.gameObject.GetComponents<T>()).ToArray();
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            if (component is Behaviour behaviour && activeInHierarchy)
                behaviour.Activate();
            return component;
        }

        public static GameObject Find(string name)
        {
            // Matches the whole name only; Unity's Find also reads a name with '/' as a path
            // through the hierarchy.
            return PlayerLoop.AllGameObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        internal override void DestroyNow()
        {
            foreach (Transform child in transform.Children.ToList())
                child.gameObject.DestroyNow();
            foreach (Component component in components.ToList())
                component.DestroyNow();
            base.DestroyNow();
            transform.SetParent(null);
            PlayerLoop.RemoveRoot(this);
        }

        internal GameObject CloneHierarchy(Transform parent)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CopyShallow(map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component source && !(source is Transform))
                    CopyFields(source, (Component)pair.Value, map);
            }
            copy.transform.SetParent(parent, false);
            copy.name = name + "(Clone)";
            if (copy.activeInHierarchy)
            {
                foreach (Transform t in copy.transform.Subtree().ToList())
                {
                    if (t.gameObject.activeInHierarchy)
                        t.gameObject.OnHierarchyActiveChanged(true);
                }
            }
            return copy;
        }

        private GameObject CopyShallow(Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(name);
            copy.active = active;
            map[this] = copy;
            map[transform] = copy.transform;
            copy.transform.CopyValuesFrom(transform);
            foreach (Component component in components.Skip(1).Where(c => !c.destroyed))
            {
                Component clone = (Component)Activator.CreateInstance(component.GetType(), true);
                clone.gameObject = copy;
                copy.components.Add(clone);
                map[component] = clone;
            }
            foreach (Transform child in transform.Children)
            {
                GameObject childCopy = child.gameObject.CopyShallow(map);
                childCopy.transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        private static void CopyFields(Component source, Component target, Dictionary<Object, Object> map)
        {
            if (source is Behaviour behaviour)
                ((Behaviour)target).enabledState = behaviour.enabledState;
            CopyFieldsOf(source.GetType(), source, target, map);
        }

        private static void CopyFieldsOf(Type type, object source, object target, Dictionary<Object, Object> map)
        {
            for (; type != null && type != typeof(object) && type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Copies every instance field, private ones without SerializeField and those
                    // marked NonSerialized included, while Unity's Instantiate copies only
                    // serialized fields and leaves the rest of the clone at their initial values.
                    if (!field.IsLiteral && !field.IsInitOnly)
                        field.SetValue(target, CopyValue(field.GetValue(source), map));
                }
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value is Object engineObject)
                return map.TryGetValue(engineObject, out Object mapped) ? mapped : value;
            if (value is Events.UnityEventBase unityEvent)
                return unityEvent.CopyWithoutListeners();
            if (value != null && !(value is string) && value.GetType().IsClass && value.GetType().IsDefined(typeof(SerializableAttribute), false) && !(value is Array) && !(value is System.Collections.IList) && !(value is Delegate))
            {
                object copy = Activator.CreateInstance(value.GetType(), true);
                CopyFieldsOf(value.GetType(), value, copy, map);
                return copy;
            }
            if (value is Array array && array.GetType().GetElementType() is Type elementType && typeof(Object).IsAssignableFrom(elementType))
            {
                Array copy = Array.CreateInstance(elementType, array.Length);
                for (int i = 0; i < array.Length; i++)
                    copy.SetValue(CopyValue(array.GetValue(i), map), i);
                return copy;
            }
            if (value is System.Collections.IList list && value.GetType().IsGenericType && typeof(Object).IsAssignableFrom(value.GetType().GetGenericArguments()[0]))
            {
                System.Collections.IList copy = (System.Collections.IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                    copy.Add(CopyValue(item, map));
                return copy;
            }
            // Arrays and lists of non-engine values, and any other value not handled above, end up
            // shared by the original and the copy, while Unity's Instantiate gives the clone its
            // own copies of serialized arrays and lists.
            return value;
        }
    }
}
