// Stand-in for Unity's engine, written from the calls in src/: box colliders, rays and the camera.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public class Collider : Component { }

    // center and size are in its object's space, so the box turns with the object.
    public class BoxCollider : Collider {
        public Vector3 center;
        public Vector3 size = new Vector3(1, 1, 1);
    }

    public struct RaycastHit {
        public Collider collider;
        public Vector3 point;
        public Vector3 normal;
    }

    public static class Physics {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) {
            return Raycast(ray, out hitInfo, maxDistance, ~0, QueryTriggerInteraction.UseGlobal);
        }

        // The nearest box that the ray enters within maxDistance; a ray that starts inside a box
        // does not hit it.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) {
            hitInfo = new RaycastHit();
            float nearest = maxDistance;
            foreach (BoxCollider box in Boxes(layerMask)) {
                Vector3 origin = box.transform.InverseTransformPoint(ray.origin) - box.center;
                Vector3 direction = box.transform.InverseTransformDirection(ray.direction);
                float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
                int enterAxis = 0;
                for (int axis = 0; axis < 3; axis++) {
                    float half = box.size[axis] / 2;
                    if (Math.Abs(direction[axis]) < 1e-9f) {
                        if (Math.Abs(origin[axis]) > half) exit = float.NegativeInfinity;
                        continue;
                    }
                    float first = (-half - origin[axis]) / direction[axis], second = (half - origin[axis]) / direction[axis];
                    if (Math.Min(first, second) > enter) {
                        enter = Math.Min(first, second);
                        enterAxis = axis;
                    }
                    exit = Math.Min(exit, Math.Max(first, second));
                }
                if (enter > exit || enter < 0 || enter > nearest) continue;
                nearest = enter;
                float side = -Math.Sign(direction[enterAxis]);
                Vector3 normal = new Vector3(enterAxis == 0 ? side : 0, enterAxis == 1 ? side : 0, enterAxis == 2 ? side : 0);
                hitInfo = new RaycastHit { collider = box, point = ray.origin + ray.direction * enter, normal = box.transform.TransformDirection(normal) };
            }
            return hitInfo.collider != null;
        }

        // The boxes that come within radius of position.
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction) {
            return Boxes(layerMask).Where(box => {
                Vector3 local = box.transform.InverseTransformPoint(position) - box.center;
                Vector3 outside = new Vector3(Gap(local.x, box.size.x), Gap(local.y, box.size.y), Gap(local.z, box.size.z));
                return outside.magnitude <= radius;
            }).ToArray<Collider>();
        }

        private static float Gap(float coordinate, float size) => Math.Max(Math.Abs(coordinate) - size / 2, 0);

        private static IEnumerable<BoxCollider> Boxes(int layerMask) {
            return PlayerLoop.Active().Where(obj => (layerMask & 1 << obj.layer) != 0).SelectMany(obj => obj.components.OfType<BoxCollider>());
        }
    }

    public class Camera : Component {
        // The first camera of the scene on an object tagged MainCamera.
        public static Camera main => PlayerLoop.Active().Where(obj => obj.tag == "MainCamera").Select(obj => obj.GetComponent<Camera>()).FirstOrDefault(camera => camera != null);

        // A pinhole of 60° vertical field of view on an 800x600 screen; y counts from the bottom.
        public Ray ScreenPointToRay(Vector3 position) {
            float perPixel = MathF.Tan(MathF.PI / 6) / 300;
            var direction = new Vector3((position.x - 400) * perPixel, (position.y - 300) * perPixel, 1);
            return new Ray(transform.position, transform.TransformDirection(direction));
        }
    }
}
