// Stand-in for the Unity engine: objects, components and the scene hierarchy, with only the
// members that the game and its host call.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {

    public class Object {
        string objectName;

        public virtual string name {
            get { return objectName; }
            set { objectName = value; }
        }

        public static GameObject Instantiate(GameObject original) {
            return Instantiate(original, original.transform.position, Quaternion.identity);
        }

        // Rotation is not modelled; the clone is a root object at the given position.
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) {
            GameObject copy = original.Clone();
            copy.name = original.name + "(Clone)";
            copy.transform.position = position;
            return copy;
        }

        // Takes effect at the end of the frame, so the object can still be used until then.
        public static void Destroy(Object obj) {
            Engine.pendingDestroy.Add(obj);
        }

        // Components on objects that are active in the hierarchy, in scene order.
        public static T[] FindObjectsOfType<T>() {
            List<T> found = new List<T>();
            foreach (Transform root in Engine.roots.ToArray()) {
                root.gameObject.Collect(found, false);
            }
            return found.ToArray();
        }
    }

    public class GameObject : Object {
        internal List<Component> components = new List<Component>();
        bool active = true;
        /// <summary>
        /// The layer is only stored here and nothing in this stub reads it, whereas in Unity it
        /// decides which cameras draw the object and which casts hit it.
        /// </summary>
        public int layer;

        public GameObject(string name) {
            this.name = name;
            transform = Attach(new Transform());
            Engine.roots.Add(transform);
        }

        public Transform transform { get; private set; }

        public bool activeSelf {
            get { return active; }
        }

        public bool activeInHierarchy {
            get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// This only sets a flag here: unlike Unity, activating an object does not run Awake or
        /// OnEnable on its scripts.
        /// </summary>
        public void SetActive(bool value) {
            active = value;
        }

        public T AddComponent<T>() where T : Component, new() {
            T component = Attach(new T());
            if (activeInHierarchy && component is MonoBehaviour behaviour) {
                behaviour.Call("Awake");
            }
            return component;
        }

        T Attach<T>(T component) where T : Component {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() {
            foreach (Component component in components) {
                if (component is T found) {
                    return found;
                }
            }
            return default(T);
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) {
            T[] found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
            List<T> found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        // Depth first: the object itself, then each child in order.
        internal void Collect<T>(List<T> found, bool includeInactive) {
            if (!includeInactive && !activeInHierarchy) {
                return;
            }
            foreach (Component component in components) {
                if (component is T match) {
                    found.Add(match);
                }
            }
            foreach (Transform child in transform.children) {
                child.gameObject.Collect(found, includeInactive);
            }
        }

        // Calls the named method, private ones too, on each script of this object.
        public void SendMessage(string methodName) {
            // A message that no script receives does nothing here, unlike Unity's default, which
            // logs an error.
            foreach (Component component in components.ToArray()) {
                if (component is MonoBehaviour behaviour) {
                    behaviour.Call(methodName);
                }
            }
        }

        internal GameObject Clone() {
            GameObject copy = new GameObject(name);
            copy.active = active;
            copy.layer = layer;
            copy.transform.localPosition = transform.localPosition;
            foreach (Component component in components) {
                if (!(component is Transform)) {
                    copy.Attach(component.Copy());
                }
            }
            foreach (Transform child in transform.children) {
                child.gameObject.Clone().transform.SetParent(copy.transform, false);
            }
            return copy;
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }

        public Transform transform {
            get { return gameObject.transform; }
        }

        public override string name {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>() {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) {
            return gameObject.GetComponentInChildren<T>(includeInactive);
        }

        // Fields are copied as they stand.
        internal virtual Component Copy() {
            // Reference fields, lists included, stay shared with the original here. Unity's
            // Instantiate gives the clone its own copies of serialized lists and points references
            // inside the cloned hierarchy at the copies.
            return (Component) MemberwiseClone();
        }
    }

    public class MonoBehaviour : Component {
        internal bool started;

        internal override Component Copy() {
            MonoBehaviour copy = (MonoBehaviour) base.Copy();
            copy.started = false;
            return copy;
        }

        // Message methods are found by name, private ones included.
        internal void Call(string methodName) {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method != null) {
                method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
        }
    }

    public class Transform : Component {
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;

        public Transform parent { get; private set; }

        public Vector3 position {
            get { return parent == null ? localPosition : parent.position + localPosition; }
            set { localPosition = parent == null ? value : value - parent.position; }
        }

        public int childCount {
            get { return children.Count; }
        }

        public Transform GetChild(int index) {
            return children[index];
        }

        // Walks child names, one level for each part of "a/b"; inactive children are found too.
        public Transform Find(string path) {
            Transform found = this;
            foreach (string childName in path.Split('/')) {
                found = found.children.Find(child => child.name == childName);
                if (found == null) {
                    return null;
                }
            }
            return found;
        }

        public void SetParent(Transform newParent) {
            SetParent(newParent, true);
        }

        public void SetParent(Transform newParent, bool worldPositionStays) {
            Vector3 world = position;
            Detach();
            parent = newParent;
            (parent == null ? Engine.roots : parent.children).Add(this);
            if (worldPositionStays) {
                position = world;
            }
        }

        // Along the object's own axes, which are the world's: rotation is not modelled.
        public void Translate(Vector3 translation) {
            localPosition = localPosition + translation;
        }

        internal void Detach() {
            (parent == null ? Engine.roots : parent.children).Remove(this);
        }
    }
}
