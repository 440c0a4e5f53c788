/*
 * Checks the taping rules on a single tape, driven through Host. The constructor presses at the
 * screen centre on a wrapping Host, so every test starts with exactly one tape. Each test then
 * moves the tape's floating point or adds path points directly, and reads the result back as world
 * points through CentreLine.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The rules under the taping job that a drag through the example does not reach.
public class DuctTapeRuleTests {
    private readonly Host host = new Host(true);
    private readonly RaycastHit hit;
    private readonly DuctTape tape;

    public DuctTapeRuleTests() {
        host.Frame();
        // The raycast is taken before the press so that its normal can be handed to
        // MoveFloatingPoint in the tests.
        hit = host.controller.ScreenRaycast(new Vector2(400, 300));
        host.Run("down 400 300");
        tape = Host.Tapes().Single();
    }

    // The world points that the tape's mesh runs through, between each pair of vertices.
    public static Vector3[] CentreLine(DuctTape tape) {
        Vector3[] vertices = tape.GetComponent<MeshFilter>().mesh.vertices;
        // Vertices come in pairs, one per tape side, and each pair's midpoint is taken into world
        // space; eight vertices give four centre points.
        return Enumerable.Range(0, vertices.Length / 2).Select(i => tape.transform.TransformPoint((vertices[2 * i] + vertices[2 * i + 1]) / 2)).ToArray();
    }

    [Fact]
    public void WithNothingBetweenThePointsTheEdgePointsAreThePointsThemselves() {
        // Hiding the wrappable leaves no surface between the points, so each given point must come
        // back unchanged within 1e-4.
        host.manager.currentWrappable.SetActive(false);
        Vector3 start = tape.transform.position, first = start + new Vector3(0.5f, 0, 0), second = start + new Vector3(0.5f, 0.5f, -1);
        tape.MoveFloatingPoint(first, hit.normal);
        tape.AddPathPoint(second, Vector3.up);
        Vector3[] line = CentreLine(tape);
        Assert.Equal(3, line.Length);
        Assert.True(Vector3.Distance(start, line[0]) < 1e-4f && Vector3.Distance(first, line[1]) < 1e-4f && Vector3.Distance(second, line[2]) < 1e-4f);
    }

    [Fact]
    public void PointsCloserThanOneHundredthAreSkipped() {
        Vector3 start = tape.transform.position;
        // A move of 0.005 from the start is under the 0.01 limit, so the line keeps one point and
        // the mesh has no triangles; a move of 0.02 adds the second point.
        tape.MoveFloatingPoint(start + new Vector3(0.005f, 0, 0), hit.normal);
        Assert.Single(CentreLine(tape));
        Assert.Empty(tape.GetComponent<MeshFilter>().mesh.triangles);
        tape.MoveFloatingPoint(start + new Vector3(0.02f, 0, 0), hit.normal);
        Assert.Equal(2, CentreLine(tape).Length);
    }
}
