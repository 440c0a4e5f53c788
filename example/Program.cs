// The host's part, which Unity and the scene file play in the original: builds the scene, plays
// frames of 1/50 s, is the mouse (one command a line on standard input) and prints what happens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public class Host {
    /// <summary>
    /// Seconds per frame: a wait of S plays Math.Round(S / step) frames, so "wait 0.98" plays 49.
    /// </summary>
    public const float step = 0.02f;
    public readonly CustomerManager manager;
    public readonly ObjectController controller;
    public readonly Animator managerAnimator;
    public readonly Animator customerAnimator;
    public readonly Transform focus;
    /// <summary>
    /// Frame prints the count before incrementing it, so the first frame is [0.00] and the fiftieth
    /// [0.98].
    /// </summary>
    private int frames;
    /// <summary>
    /// Null until the first frame, so that frame always prints the state.
    /// </summary>
    private GameState? lastState;
    /// <summary>
    /// Per animator, how many parametersSet entries are already printed, so that each entry prints
    /// once.
    /// </summary>
    private readonly Dictionary<Animator, int> animatorLinesPrinted = new Dictionary<Animator, int>();
    private List<GameObject> spawned = new List<GameObject>();

    public Host(bool testing) {
        // Needed before any object is made: each GameObject constructor joins PlayerLoop.roots,
        // and a later Host in the same process would otherwise keep the earlier scene and its
        // coroutines.
        PlayerLoop.Reset();
        // Statics outlive a scene, as in Unity; each new scene here starts without them.
        CustomerManager.singleton = null;
        ObjectController.singleton = null;

        // Camera.main finds it by this tag. With identity rotation, the ray through screen centre
        // (400, 300) runs along +z and meets the hover zone's near face at z = 4.5, 14.5 units
        // away.
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        camera.transform.position = new Vector3(0, 0, -10);
        focus = new GameObject("Focus Object").transform;
        var hoverZone = new GameObject("Hover Zone") { tag = "HoverZone" };
        hoverZone.transform.position = new Vector3(0, 0, 5);
        hoverZone.AddComponent<BoxCollider>().size = new Vector3(16, 12, 1);

        var managerObject = new GameObject("Customer Manager");
        managerAnimator = managerObject.AddComponent<Animator>();
        manager = managerObject.AddComponent<CustomerManager>();
        manager.wrappablePrefabs = new[] {
            Box("Small Box", new Vector3(3, 3, 3), Quaternion.Euler(-30, 40, 0)),
            Box("Flat Box", new Vector3(5, 2, 3), Quaternion.Euler(-35, -30, 0)),
            Box("Tall Box", new Vector3(2.5f, 4.5f, 2.5f), Quaternion.Euler(-25, 45, 0)),
        };
        var customer = new GameObject("Customer");
        customerAnimator = customer.AddComponent<Animator>();
        customer.AddComponent<Customer>();
        Set(manager, "focusObject", focus);
        Set(manager, "testing", testing);
        Set(manager, "customer", customerAnimator);

        GameObject tape = Prefab(new GameObject("Duct Tape"));
        tape.AddComponent<MeshFilter>();
        // Parented under the tape, so it leaves the scene with the prefab, and Object.Copy points
        // each tape copy's floatingPathPoint at that copy's own child.
        var floatingPoint = new GameObject("Floating Point");
        floatingPoint.transform.parent = tape.transform;
        DuctTape ductTape = tape.AddComponent<DuctTape>();
        Set(ductTape, "width", 0.3f);
        Set(ductTape, "pathPointPrefab", Prefab(new GameObject("Path Point")));
        Set(ductTape, "floatingPathPoint", floatingPoint);

        controller = new GameObject("Object Controller").AddComponent<ObjectController>();
        controller.focusObject = focus;
        controller.timerImage = new GameObject("Timer").AddComponent<Image>();
        Set(controller, "ductTapePrefab", ductTape);
        Set(controller, "virtualCursor", new GameObject("Virtual Cursor").transform);
    }

    public static void Main(string[] args) {
        var host = new Host(args.Contains("--testing"));
        string line;
        while ((line = Console.ReadLine()) != null) host.Run(line);
        // After input ends, each tape in the scene prints as its mesh vertices in world space,
        // labelled with its parent's name.
        foreach (DuctTape tape in Tapes()) {
            Vector3[] vertices = tape.GetComponent<MeshFilter>().mesh.vertices;
            Console.WriteLine("tape on " + tape.transform.parent.name + ": " + string.Join(" ", vertices.Select(tape.transform.TransformPoint)));
        }
    }

    public static List<DuctTape> Tapes() => PlayerLoop.Active().Select(obj => obj.GetComponent<DuctTape>()).Where(tape => tape != null).ToList();

    // wait S | down X Y | move X Y [S] | up; pixels on the 800x600 screen, y from the bottom.
    public void Run(string line) {
        // A blank or all-space line gives no words and returns before playing a frame.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        float Number(int index) => float.Parse(words[index], CultureInfo.InvariantCulture);
        if (words.Length == 0) return;
        switch (words[0]) {
            case "wait":
                for (int i = (int)Math.Round(Number(1) / step); i > 0; i--) Frame();
                break;
            case "down":
                Input.mousePosition = new Vector3(Number(1), Number(2), 0);
                // Step clears the press at the end of this frame, so GetMouseButtonDown sees it in
                // this frame only.
                Input.Press();
                Frame();
                break;
            case "move":
                // Straight steps from the last mouse position: from (400, 300), "move 500 300 0.1"
                // sets x to 420, 440, 460, 480, 500 over 5 frames; without S, or with an S of 0,
                // the move takes one frame.
                Vector3 from = Input.mousePosition, to = new Vector3(Number(1), Number(2), 0);
                int count = words.Length > 3 ? Math.Max(1, (int)Math.Round(Number(3) / step)) : 1;
                for (int i = 1; i <= count; i++) {
                    Input.mousePosition = from + (to - from) * ((float)i / count);
                    Frame();
                }
                break;
            case "up":
                // Like the press, the release holds for this one frame only.
                Input.Release();
                Frame();
                break;
            default:
                Console.WriteLine("unknown command: " + line);
                break;
        }
    }

    public void Frame() {
        PlayerLoop.Step(step);
        string time = ((frames++) * step).ToString("F2", CultureInfo.InvariantCulture);
        foreach (Animator animator in new[] { managerAnimator, customerAnimator }) {
            // An animator not yet in the dictionary gives 0, so all of its parameters print.
            animatorLinesPrinted.TryGetValue(animator, out int printed);
            foreach (string parameter in animator.parametersSet.Skip(printed)) {
                Console.WriteLine($"[{time}] {animator.name} animator: {parameter}");
                // The despawn clip's animation event in the original scene.
                if (animator == managerAnimator && parameter == "despawnObjects") manager.DestroyWrappable();
            }
            animatorLinesPrinted[animator] = animator.parametersSet.Count;
        }
        if (manager.currentState != lastState) {
            lastState = manager.currentState;
            Console.WriteLine($"[{time}] state {lastState}, timer fill {controller.timerImage.fillAmount.ToString("F2", CultureInfo.InvariantCulture)}");
        }
        // Objects are compared by reference, so a fresh copy of a prefab prints as a spawn even
        // under a name seen before.
        List<GameObject> now = PlayerLoop.Active().Where(obj => obj.GetComponent<Wrappable>() != null || obj.GetComponent<DuctTape>() != null).ToList();
        foreach (GameObject obj in now.Except(spawned)) Console.WriteLine($"[{time}] spawned {obj.name} at {obj.transform.position}");
        foreach (GameObject obj in spawned.Except(now)) Console.WriteLine($"[{time}] destroyed {obj.name}");
        spawned = now;
    }

    // A prefab lies outside the scene: only its copies get messages and physics.
    private static GameObject Prefab(GameObject obj) {
        // Undoes the constructor's entry in roots; children attached later stay out of the scene
        // with it.
        PlayerLoop.roots.Remove(obj);
        return obj;
    }

    private static GameObject Box(string name, Vector3 size, Quaternion rotation) {
        // The rotation becomes the prefab's local rotation, which CopyTree gives every copy.
        GameObject box = Prefab(new GameObject(name));
        box.transform.rotation = rotation;
        box.AddComponent<BoxCollider>().size = size;
        box.AddComponent<Wrappable>();
        return box;
    }

    // As the scene file sets a private [SerializeField] field.
    private static void Set(object target, string field, object value) {
        // A name that matches no field makes GetField return null, and SetValue then throws
        // NullReferenceException.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}
