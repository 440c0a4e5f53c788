/*
 * Builds a flat strip mesh of tape over a surface, from points held in the tape object's local
 * space. Initialize seeds the first point at the local origin. MoveFloatingPoint updates a pending
 * point that previews the last segment. AddPathPoint commits two edge points, found by stepping
 * along each face until the probe leaves it, so the strip folds over the edge between faces. The
 * new point then becomes the pending point. UpdateMesh rebuilds the whole mesh on each call, from
 * the committed points plus the pending one.
 */
using System.Collections.Generic;
using UnityEngine;

public class DuctTape : MonoBehaviour
{
    private Vector3[] vertices;
    private Vector3[] normals;
    private int[] tris;
    [SerializeField]
    private float width;
    [SerializeField]
    private float edgeDetectionStep = 0.004f;
    [SerializeField]
    private GameObject pathPointPrefab;
    /// <summary>
    /// Committed points; the first is always the local origin.
    /// </summary>
    private List<TapePoint> tapePoints;
    /// <summary>
    /// Pending point, kept out of tapePoints and appended only in UpdateMesh.
    /// </summary>
    private TapePoint potentialPathPoint;
    [SerializeField]
    private GameObject floatingPathPoint;
    [SerializeField]
    private bool showEdges;

    /// <summary>
    /// position is not read: the tape object itself sits at the start point, so the first point is
    /// the local origin.
    /// </summary>
    public void Initialize(Vector3 position, Vector3 normal)
    {
        tapePoints = new List<TapePoint>();
        // Holding the normal in local space keeps it correct as the parent object rotates.
        tapePoints.Add(new TapePoint(Vector3.zero, transform.InverseTransformDirection(normal)));
    }

    /// <summary>
    /// ObjectController tests each new cursor hit against this plane to decide whether the cursor
    /// is still on the same face.
    /// </summary>
    public Plane LatestTapePointPlane() {
        Debug.DrawLine(transform.TransformPoint(tapePoints[tapePoints.Count - 1].localPos), 
        transform.TransformPoint(tapePoints[tapePoints.Count - 1].localPos) + transform.TransformDirection(tapePoints[tapePoints.Count - 1].normal) * 3, Color.red);
        return GetTapePointPlane(tapePoints[tapePoints.Count - 1]);
    }

    public void MoveFloatingPoint(Vector3 position, Vector3 normal) {
        floatingPathPoint.transform.position = position;
        potentialPathPoint.localPos = floatingPathPoint.transform.localPosition;
        potentialPathPoint.normal = transform.InverseTransformDirection(normal);
        UpdateMesh();
    }

    /// <summary>
    /// Example: committed [P0], pending P1 on face A, and a hit Q on face B. FindEdge gives E1 near
    /// the edge on A and E2 near it on B, the committed list becomes [P0, E1, E2], and Q becomes
    /// the pending point.
    /// </summary>
    public void AddPathPoint(Vector3 position, Vector3 normal) {
        floatingPathPoint.transform.position = position;
        TapePoint newPathPoint = new TapePoint(floatingPathPoint.transform.localPosition, transform.InverseTransformDirection(normal));
        TapePoint edgePoint1;
        TapePoint edgePoint2;
        FindEdge(potentialPathPoint, newPathPoint, out edgePoint1, out edgePoint2);
        tapePoints.Add(edgePoint1);
        tapePoints.Add(edgePoint2);
        potentialPathPoint = newPathPoint;
        UpdateMesh();
    }

    private bool FindEdge(TapePoint firstPoint, TapePoint secondPoint, out TapePoint firstEdge, out TapePoint secondEdge) {
        // If no edge is found, the endpoints themselves are what get committed.
        firstEdge = firstPoint;
        secondEdge = secondPoint;
        Plane firstPlane = GetTapePointPlane(firstPoint);
        Plane secondPlane = GetTapePointPlane(secondPoint);
        Vector3 worldPointA = transform.TransformPoint(firstPoint.localPos);
        Vector3 worldNormalA = transform.TransformDirection(firstPoint.normal);
        Vector3 worldPointB = transform.TransformPoint(secondPoint.localPos);
        Vector3 worldNormalB = transform.TransformDirection(secondPoint.normal);
        // check if nothing is inbetween the two points
        ObjectRaycast(worldPointA, (worldPointB - worldPointA).normalized, (worldPointB - worldPointA).magnitude);
        // Looks for any non-trigger collider on layer 1 within the tape offset plus 0.01 of the
        // segment's midpoint; if there is none, both points are returned unchanged.
        if(Physics.OverlapSphere(worldPointA + (worldPointB - worldPointA) / 2, ObjectController.singleton.ductTapeDistance + 0.01f, 1 ,QueryTriggerInteraction.Ignore).Length == 0) {
            Debug.Log("distance: " +(worldPointB - worldPointA).magnitude);
            if(showEdges) {
                Instantiate(pathPointPrefab, worldPointA, Quaternion.identity, transform);
                Instantiate(pathPointPrefab, worldPointB, Quaternion.identity, transform);
            }
            Debug.DrawLine(worldPointA, worldPointB, Color.green);
            Debug.Log("NOTHING INBETWEEN");
            return true;
        }

        // search for first edge
        Vector3 firstSearchDirection = firstPlane.ClosestPointOnPlane(worldPointB) - worldPointA;
        RaycastHit lastHit = new RaycastHit();
        // Each probe casts down along -normal slightly past the tape offset. The search stops at
        // the first probe that misses, or that hits a surface tilted more than 1 degree from A's
        // normal. The last good hit, lifted by the offset, becomes the edge point.
        for(int i = 0; i<100; i++) {
            Vector3 pos = worldPointA + firstSearchDirection.normalized * i * edgeDetectionStep;
            RaycastHit hit = ObjectRaycast(pos, -worldNormalA, ObjectController.singleton.ductTapeDistance + 0.01f);
            Debug.DrawLine(pos, pos - worldNormalA * (ObjectController.singleton.ductTapeDistance + 0.01f), Color.magenta);
            if(hit.collider == null || Vector3.Angle(hit.normal, worldNormalA) > 1){
                Debug.Log("found first edge: " + hit.collider + " " + Vector3.Angle(hit.normal, worldNormalA));
                if(showEdges) {
                    GameObject firstEdgeInstance = Instantiate(pathPointPrefab, transform);
                    firstEdgeInstance.transform.position = lastHit.point + lastHit.normal * ObjectController.singleton.ductTapeDistance;
                    firstEdgeInstance.name = "First Edge";
                }
                // If the very first probe fails, lastHit has no collider and firstEdge stays
                // firstPoint; the same holds if all 100 probes succeed.
                if(lastHit.collider != null) {
                    firstEdge = new TapePoint(transform.InverseTransformPoint(lastHit.point + lastHit.normal * ObjectController.singleton.ductTapeDistance), transform.InverseTransformDirection(lastHit.normal));
                }
                break;
            }
            if(hit.collider != null) lastHit = hit;
        }

        // search for second edge
        Vector3 secondSearchDirection = secondPlane.ClosestPointOnPlane(worldPointA) - worldPointB;
        lastHit = new RaycastHit();
        for(int i = 0; i<100; i++) {
            Vector3 pos = worldPointB + secondSearchDirection.normalized * i * edgeDetectionStep;
            RaycastHit hit = ObjectRaycast(pos, -worldNormalB, ObjectController.singleton.ductTapeDistance + 0.01f);
            Debug.DrawLine(pos, pos - worldNormalB * (ObjectController.singleton.ductTapeDistance + 0.01f), Color.yellow);
            if(hit.collider == null || Vector3.Angle(hit.normal, worldNormalB) > 1){
                if(showEdges) {
                    GameObject secondEdgeInstance = Instantiate(pathPointPrefab, transform);
                    secondEdgeInstance.transform.position = lastHit.point + lastHit.normal * ObjectController.singleton.ductTapeDistance;
                    secondEdgeInstance.name = "Second Edge";
                }
                if(lastHit.collider != null) {
                    secondEdge = new TapePoint(transform.InverseTransformPoint(lastHit.point + lastHit.normal * ObjectController.singleton.ductTapeDistance), transform.InverseTransformDirection(lastHit.normal));
                }
                break;
            }
            if(hit.collider != null) lastHit = hit;
        }
 
        return true;
    }

    private Plane GetTapePointPlane(TapePoint tapePoint) {
        return new Plane(transform.TransformDirection(tapePoint.normal), transform.TransformPoint(tapePoint.localPos));
    }

    /// <summary>
    /// The mesh is cleared and rebuilt from every point on each call, so its cost grows with the
    /// length of the tape.
    /// </summary>
    private void UpdateMesh() {
        Mesh mesh = GetComponent<MeshFilter>().mesh;
        mesh.Clear();
        List<TapePoint> totalTapePoints = new List<TapePoint>(tapePoints);
        // The pending point is appended only when it differs from the last committed point. Right
        // after Initialize, both are at the origin, so the count stays 1 and nothing is drawn.
        if(potentialPathPoint.localPos != totalTapePoints[totalTapePoints.Count - 1].localPos)
            totalTapePoints.Add(potentialPathPoint);
        if(totalTapePoints.Count <= 1) return;

        List<Vector3> vertices = new List<Vector3>();
        List<int> tris = new List<int>();
        List<Vector3> normals = new List<Vector3>();

        for(int i = 0; i<totalTapePoints.Count; i++) {
            Vector3 forward = Vector3.forward;
            Vector3 normal = totalTapePoints[i].normal;
            Vector3 curPos = totalTapePoints[i].localPos;
            // A point closer than 0.01 to the previous list entry adds no vertices.
            if(i != 0 && Vector3.Distance(totalTapePoints[i].localPos, totalTapePoints[i-1].localPos) < 0.01f) continue;
            if(i != 0) {
                forward = (curPos - totalTapePoints[i - 1].localPos).normalized;
            }
            else {
                // The first point takes its direction from the second, which the count check above
                // guarantees exists.
                forward = (totalTapePoints[1].localPos - curPos).normalized;
            }
            // Example: forward (0,0,1) and normal (0,1,0) give outward (1,0,0); with width 0.1 the
            // two vertices sit at curPos ± (0.05,0,0).
            Vector3 outward = Vector3.Cross(-forward, normal);
            vertices.Add(curPos + outward * width / 2f);
            vertices.Add(curPos - outward * width / 2f);
            // Each new pair joins the previous pair with two triangles. The second six indices
            // repeat them with reversed winding, so the strip renders from both sides.
            if(i != 0) {
                tris.Add(vertices.Count-4);
                tris.Add(vertices.Count-3);
                tris.Add(vertices.Count-2);
                tris.Add(vertices.Count-1);
                tris.Add(vertices.Count-2);
                tris.Add(vertices.Count-3);

                tris.Add(vertices.Count-2);
                tris.Add(vertices.Count-3);
                tris.Add(vertices.Count-4);
                tris.Add(vertices.Count-3);
                tris.Add(vertices.Count-2);
                tris.Add(vertices.Count-1);
            }
            normals.Add(normal);
            normals.Add(normal);
        }
        // Vertices are assigned before triangles, because Unity checks triangle indices against
        // the current vertex count.
        mesh.vertices = vertices.ToArray();
        mesh.triangles = tris.ToArray();
        mesh.normals = normals.ToArray();
    }

    /// <summary>
    /// Tests only layer 1 (Default) and ignores triggers; on a miss the returned hit has a null
    /// collider, which callers check.
    /// </summary>
    private RaycastHit ObjectRaycast(Vector3 start, Vector3 direction, float distance) {
        Ray ray = new Ray(start, direction);
        RaycastHit hit;
        Physics.Raycast(ray, out hit, distance, 1, QueryTriggerInteraction.Ignore);
        return hit;
    }
}

/// <summary>
/// Position and surface normal, both in the tape object's local space.
/// </summary>
struct TapePoint {
    public Vector3 localPos;
    public Vector3 normal;

    public TapePoint(Vector3 localPos, Vector3 normal) {
        this.localPos = localPos;
        this.normal = normal;
    }
}
