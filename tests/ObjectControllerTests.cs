/*
 * Drives ObjectController through Host with scripted mouse commands and checks the outcomes. Drags
 * beside the object only turn it, while a press in the wrong game state does nothing. Drags on the
 * object lay tape that bends round an edge, and the taping timer ends wrapping once. EdgeCrossing
 * finds two screen points on either side of a face edge so the bend test does not depend on the
 * object's exact pose.
 */
using System;
using UnityEngine;
using Xunit;

public class ObjectControllerTests {
    // 12 px either side of the edge between the face under the screen's centre and the next face.
    private static (int press, int across) EdgeCrossing(Host host) {
        // The normal under the centre is the reference that later pixels are compared against.
        Vector3 centre = host.controller.ScreenRaycast(new Vector2(400, 300)).normal;
        foreach (int direction in new[] { -1, 1 }) {
            // Walks left, then right, one pixel at a time inside the 800 px width. It stops at
            // empty space or the HoverZone, and at the first normal more than 10° off it returns
            // the points 12 px back on the face and 12 px past the edge.
            for (int x = 400; x > 0 && x < 800; x += direction) {
                RaycastHit hit = host.controller.ScreenRaycast(new Vector2(x, 300));
                if (hit.collider == null || hit.collider.CompareTag("HoverZone")) break;
                if (Vector3.Angle(hit.normal, centre) > 10) return (x - 12 * direction, x + 12 * direction);
            }
        }
        throw new InvalidOperationException("no edge beside the centre");
    }

    [Theory]
    [InlineData(650, 450)] // on the HoverZone backdrop
    [InlineData(20, 20)] // on nothing
    public void DragBesideTheObjectOnlyTurnsIt(int x, int y) {
        var host = new Host(true);
        host.Run($"down {x} {y}");
        host.Run($"move {x + 50} {y}");
        host.Run("wait 0.5");
        // 26 frames, 50 px from the press point, rotationSpeed 1, 0.02 s a frame: about world y.
        Assert.Equal(26f, Vector3.Angle(Vector3.forward, host.focus.forward), 2);
        Assert.Equal(0f, host.focus.forward.y, 4);
        // Releasing must stop the turning: the angle after another half second is still 26°.
        host.Run("up");
        host.Run("wait 0.5");
        Assert.Equal(26f, Vector3.Angle(Vector3.forward, host.focus.forward), 2);
        Assert.Empty(Host.Tapes());
    }

    [Fact]
    public void PressWhileNotWrappingLaysNoTapeAndTheAppearingObjectDoesNotTurn() {
        // Host(false) starts in a state other than wrapping, and after 1.2 s the object is still
        // appearing, so the press and drag must leave the rotation at identity.
        var host = new Host(false);
        host.Run("wait 1.2");
        host.Run("down 400 300");
        host.Run("move 450 300 0.5");
        Assert.Equal(GameState.objectAppears, host.manager.currentState);
        Assert.Empty(Host.Tapes());
        Assert.Equal(Quaternion.identity, host.focus.rotation);
    }

    [Fact]
    public void TapeFollowsTheDragOnAFaceAndBendsRoundTheEdge() {
        var host = new Host(true);
        host.Frame();
        (int press, int across) = EdgeCrossing(host);
        RaycastHit hit = host.controller.ScreenRaycast(new Vector2(press, 300));
        host.Run($"down {press} 300");
        DuctTape tape = Assert.Single(Host.Tapes());
        Assert.Same(host.manager.currentWrappable.transform, tape.transform.parent);
        // The tape starts at the hit point lifted 0.05 along the face normal, parented to the
        // wrappable.
        Assert.True(Vector3.Distance(hit.point + hit.normal * 0.05f, tape.transform.position) < 1e-4f);

        // A quarter of the way towards the far point stays on the same face; for example, a press
        // at 388 and a far point at 412 give 394.
        host.Run($"move {(press * 3 + across) / 4} 300");
        Mesh mesh = tape.GetComponent<MeshFilter>().mesh;
        hit = host.controller.ScreenRaycast(Input.mousePosition);
        // Two centre points give four vertices and twelve triangle indices, with the pair 0.3
        // apart as the tape width.
        Assert.Equal((4, 12, 4), (mesh.vertices.Length, mesh.triangles.Length, mesh.normals.Length));
        Assert.Equal(0.3f, Vector3.Distance(mesh.vertices[2], mesh.vertices[3]), 4);
        Assert.True(Vector3.Distance(hit.point + hit.normal * 0.05f, DuctTapeRuleTests.CentreLine(tape)[1]) < 1e-3f);

        host.Run($"move {across} 300 0.2");
        // Four centre points now exist: the start, the first drag point and two edge points.
        Assert.Equal((8, 36), (mesh.vertices.Length, mesh.triangles.Length));
        // The two edge points: the last ones on each face, 0.05 above it, so about 0.07 apart.
        Vector3[] line = DuctTapeRuleTests.CentreLine(tape);
        Assert.InRange(Vector3.Distance(line[1], line[2]), 0.065f, 0.085f);
        // Vertices 2 and 4 belong to centre points on the two faces, so their normals should be
        // about 90° apart.
        Assert.InRange(Vector3.Angle(mesh.normals[2], mesh.normals[4]), 80f, 100f);
    }

    [Fact]
    public void TimerRunsOnlyWhileTapingAndEndsWrappingOnce() {
        var host = new Host(true);
        host.Run("down 400 300");
        host.Run("wait 4.98");
        // The timer only counts while the mouse is down, so the two second wait after release must
        // leave the fill unchanged.
        Assert.Equal(0.5f, host.controller.timerImage.fillAmount, 3);
        host.Run("up");
        host.Run("wait 2");
        Assert.Equal(0.5f, host.controller.timerImage.fillAmount, 3);
        host.Run("down 400 300");
        host.Run("wait 4.9");
        Assert.Equal(GameState.wrapping, host.manager.currentState);
        // Another 0.2 s of pressing empties the timer, which sets each animator parameter exactly
        // once.
        host.Run("wait 0.2");
        Assert.Equal(0f, host.controller.timerImage.fillAmount);
        Assert.Equal(GameState.wrappingFinished, host.manager.currentState);
        Assert.Equal(new[] { "finishedWrapping" }, host.managerAnimator.parametersSet);
        Assert.Equal(new[] { "approve" }, host.customerAnimator.parametersSet);
    }
}
