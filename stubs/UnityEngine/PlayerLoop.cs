// Stand-in for Unity's engine, written from the calls in src/: the scene and the player loop that
// the host steps once a frame.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public static class PlayerLoop {
        // The scene's root objects; a prefab is an object kept out of this tree.
        public static readonly List<GameObject> roots = new List<GameObject>();
        private static readonly HashSet<MonoBehaviour> awoken = new HashSet<MonoBehaviour>();
        private static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
        private static readonly List<(MonoBehaviour owner, IEnumerator routine, int frame, double until)> waiting = new();
        private static int frame;
        private static double time;

        // An empty scene, as at a scene load.
        public static void Reset() {
            roots.Clear();
            awoken.Clear();
            started.Clear();
            waiting.Clear();
        }

        // Active objects of the scene, parents before children; an inactive object hides its children.
        public static List<GameObject> Active() {
            var active = new List<GameObject>();
            void Add(GameObject obj) {
                if (!obj.activeSelf) return;
                active.Add(obj);
                foreach (Transform child in obj.transform.children.ToList()) Add(child.gameObject);
            }
            foreach (GameObject root in roots.ToList()) Add(root);
            return active;
        }

        public static void Step(float deltaTime) {
            Time.deltaTime = deltaTime;
            time += deltaTime;
            frame++;
            List<MonoBehaviour> behaviours = Active().SelectMany(obj => obj.components).OfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour behaviour in behaviours) {
                if (awoken.Add(behaviour)) Send(behaviour, "Awake");
            }
            foreach (MonoBehaviour behaviour in behaviours) {
                if (Live(behaviour) && started.Add(behaviour)) Send(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in behaviours) {
                if (Live(behaviour)) Send(behaviour, "Update");
            }
            // Only coroutines that yielded in an earlier frame resume; the small margin absorbs
            // the rounding of summed frame times.
            foreach (var entry in waiting.ToList()) {
                if (entry.frame == frame || time < entry.until - 1e-6) continue;
                waiting.Remove(entry);
                if (Live(entry.owner)) Run(entry.owner, entry.routine);
            }
            Input.EndFrame();
        }

        // Runs the coroutine up to its next yield, then keeps it until that yield is over.
        internal static void Run(MonoBehaviour owner, IEnumerator routine) {
            if (!routine.MoveNext()) return;
            double seconds = routine.Current is WaitForSeconds wait ? wait.seconds : 0;
            waiting.Add((owner, routine, frame, time + seconds));
        }

        private static bool Live(Component component) => Active().Contains(component.gameObject);

        private static void Send(MonoBehaviour behaviour, string message) => behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
    }

    public static class Time {
        public static float deltaTime { get; internal set; }
    }

    public class WaitForSeconds {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public static class Input {
        public static Vector3 mousePosition;
        private static bool pressed;
        private static bool released;

        public static bool GetMouseButtonDown(int button) => button == 0 && pressed;
        public static bool GetMouseButtonUp(int button) => button == 0 && released;

        // The host's mouse: a press or a release holds for the coming frame only.
        public static void Press() => pressed = true;

        public static void Release() => released = true;

        internal static void EndFrame() => pressed = released = false;
    }
}
