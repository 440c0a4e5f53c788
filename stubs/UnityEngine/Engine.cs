// Stand-in for Unity's engine, written from the calls in src/: animator, mesh, log, attributes and UI.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class Animator : Component {
        // Each parameter the scripts set, in order ("Visible = True", "spawnObject"), for the host to read.
        public readonly List<string> parametersSet = new List<string>();

        public void SetBool(string name, bool value) => parametersSet.Add(name + " = " + value);

        public void SetTrigger(string name) => parametersSet.Add(name);
    }

    public class Mesh : Object {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public Vector3[] normals = new Vector3[0];

        public void Clear() {
            vertices = new Vector3[0];
            triangles = new int[0];
            normals = new Vector3[0];
        }
    }

    public class MeshFilter : Component {
        private Mesh ownMesh;

        // Each copy makes its own mesh on first use.
        public Mesh mesh => ownMesh ??= new Mesh();
    }

    public static class Debug {
        public static void Log(object message) => Console.WriteLine(message);

        // The renderer is not rebuilt: nothing is drawn.
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }
}

namespace UnityEngine.UI {
    public class Image : Component {
        public float fillAmount;
    }
}

namespace UnityEngine.Events {
    // Only so that the scripts' using compiles.
    public delegate void UnityAction();
}
