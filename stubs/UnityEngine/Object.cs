// Stand-in for Unity's engine, written from the calls in src/: objects, components and their copies.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public class Object {
        public virtual string name { get; set; }

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Copy(original, parent);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object {
            T copy = Copy(original, parent);
            Transform copyTransform = GameObjectOf(copy).transform;
            copyTransform.position = position;
            copyTransform.rotation = rotation;
            return copy;
        }

        // The object and its children leave the scene.
        public static void Destroy(Object obj) => GameObjectOf(obj).transform.Detach();

        static GameObject GameObjectOf(Object obj) => obj as GameObject ?? ((Component)obj).gameObject;

        // Copies the whole tree of original's object; fields that point into that tree point into the copy.
        static T Copy<T>(T original, Transform parent) where T : Object {
            var copies = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(GameObjectOf(original), copies);
            copy.name += "(Clone)";
            foreach (Component component in copies.Values.OfType<Component>()) {
                for (System.Type type = component.GetType(); type != typeof(Object); type = type.BaseType) {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                        if (field.GetValue(component) is Object target && copies.TryGetValue(target, out Object targetCopy)) field.SetValue(component, targetCopy);
                    }
                }
            }
            copy.transform.Attach(parent);
            return (T)copies[original];
        }

        static GameObject CopyTree(GameObject original, Dictionary<Object, Object> copies) {
            var copy = new GameObject(original.name) { tag = original.tag, layer = original.layer };
            copy.SetActive(original.activeSelf);
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copies[original] = copy;
            copies[original.transform] = copy.transform;
            foreach (Component component in original.components) {
                if (component is Transform) continue;
                // MemberwiseClone copies every field, private and unserialized ones too, and
                // leaves the copy sharing arrays and lists with the original; Unity's Instantiate
                // copies only serialized fields and gives the copy its own.
                var componentCopy = (Component)component.MemberwiseClone();
                copy.components.Add(componentCopy);
                copies[component] = componentCopy;
            }
            foreach (Transform child in original.transform.children) {
                CopyTree(child.gameObject, copies).transform.Attach(copy.transform);
            }
            return copy;
        }
    }

    public class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        public string tag = "Untagged";
        public int layer;

        // A new object joins the scene as a root.
        public GameObject(string name) {
            this.name = name;
            transform = AddComponent<Transform>();
            PlayerLoop.roots.Add(this);
        }

        public Transform transform { get; }
        public GameObject gameObject => this;
        public bool activeSelf { get; private set; } = true;

        /// <summary>
        /// Awake waits for the next PlayerLoop.Step, whereas Unity calls it inside AddComponent
        /// when the object is active.
        /// </summary>
        public T AddComponent<T>() where T : Component, new() {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value) => activeSelf = value;
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public bool CompareTag(string tag) => gameObject.tag == tag;
    }

    public class MonoBehaviour : Component {
        public void StartCoroutine(IEnumerator routine) => PlayerLoop.Run(this, routine);
    }
}
