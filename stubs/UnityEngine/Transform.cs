// Stand-in for Unity's engine, written from the calls in src/: the transform tree (no scale).
using System.Collections.Generic;

namespace UnityEngine {
    public enum Space { World, Self }

    public class Transform : Component {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        // Setting the parent keeps the world pose, as in Unity.
        public Transform parent {
            get => parentTransform;
            set {
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                Attach(value);
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public Vector3 position {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }

        public Quaternion rotation {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;

        /// <summary>
        /// Set-only here; Unity's Transform.up can also be read.
        /// </summary>
        public Vector3 up {
            set => rotation = Quaternion.FromToRotation(Vector3.up, value);
        }

        public Vector3 TransformPoint(Vector3 point) => position + rotation * point;
        public Vector3 InverseTransformPoint(Vector3 point) => Quaternion.Inverse(rotation) * (point - position);
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

        public void Rotate(Vector3 eulers, Space relativeTo) {
            Quaternion turn = Quaternion.Euler(eulers.x, eulers.y, eulers.z);
            rotation = relativeTo == Space.World ? turn * rotation : rotation * turn;
        }

        // Hangs this tree under newParent (null: a scene root), keeping its local pose.
        internal void Attach(Transform newParent) {
            Detach();
            parentTransform = newParent;
            if (newParent == null) PlayerLoop.roots.Add(gameObject);
            else newParent.children.Add(this);
        }

        // Takes this tree out of the scene.
        internal void Detach() {
            if (parentTransform == null) PlayerLoop.roots.Remove(gameObject);
            else parentTransform.children.Remove(this);
            parentTransform = null;
        }
    }
}
