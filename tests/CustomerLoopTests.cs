/*
 * Each test builds its own Host, which resets the static scene, then plays frames through Frame or
 * Run and checks the manager's state, the animators' parameter lists and which wrappables are
 * active. The cases cover the normal start with the customer shown first, the testing start that
 * wraps at once, the order in which prefabs come out, and the clearing and return of the customer
 * after wrapping.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The stand-in's scene is static: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class CustomerLoopTests {
    public static List<GameObject> Wrappables() => PlayerLoop.Active().Where(obj => obj.GetComponent<Wrappable>() != null).ToList();

    [Fact]
    public void NormalStartShowsTheCustomerThenSpawnsThenWraps() {
        var host = new Host(false);
        host.Frame();
        Assert.Equal(new[] { "Visible = True" }, host.customerAnimator.parametersSet);
        // 49 frames, so 50 in all: one second of play with nothing spawned yet; the next frame
        // spawns.
        host.Run("wait 0.98");
        Assert.Empty(Wrappables());
        host.Frame();
        Assert.Same(host.focus, Assert.Single(Wrappables()).transform.parent);
        Assert.Equal(new[] { "spawnObject" }, host.managerAnimator.parametersSet);
        host.Run("wait 0.98");
        Assert.Equal(GameState.objectAppears, host.manager.currentState);
        host.Frame();
        Assert.Equal(GameState.wrapping, host.manager.currentState);
        Assert.Equal(1f, host.controller.timerImage.fillAmount);
    }

    [Fact]
    public void TestingStartSpawnsAndWrapsInTheFirstFrame() {
        var host = new Host(true);
        host.Frame();
        Assert.Equal(GameState.wrapping, host.manager.currentState);
        Assert.Single(Wrappables());
        Assert.Empty(host.customerAnimator.parametersSet);
    }

    [Fact]
    public void PoolGivesEachPrefabOnceARoundThenAFreshSet() {
        var host = new Host(true);
        host.Frame();
        var names = new List<string> { host.manager.currentWrappable.name };
        for (int i = 0; i < 5; i++) {
            host.manager.DestroyWrappable();
            // Turning the focus first lets the next assertion show that spawning puts its rotation
            // back to identity, compared exactly by the stub's Equals.
            host.focus.Rotate(new Vector3(10, 20, 0), Space.World);
            host.manager.SpawnNextWrappable();
            Assert.Equal(Quaternion.identity, host.focus.rotation);
            names.Add(host.manager.currentWrappable.name);
        }
        // Six names across two rounds of three prefabs: each round holds all three.
        Assert.Equal(3, names.Take(3).Distinct().Count());
        Assert.Equal(3, names.Skip(3).Distinct().Count());
    }

    [Fact]
    public void AfterWrappingTheObjectGoesAndTheCustomerComesBackWithTheNext() {
        var host = new Host(true);
        // Presses at screen centre, then plays frames until wrapping ends; the press itself lasts
        // only the first of those frames.
        host.Run("down 400 300");
        while (host.manager.currentState == GameState.wrapping) host.Frame();
        GameObject wrapped = host.manager.currentWrappable;
        host.Run("up");
        host.Run("wait 5.96");
        Assert.Equal(GameState.wrappingFinished, host.manager.currentState);
        host.Frame();
        Assert.Equal("despawnObjects", host.managerAnimator.parametersSet.Last());
        Assert.Equal("Visible = False", host.customerAnimator.parametersSet.Last());
        Assert.Empty(Wrappables());
        Assert.Empty(Host.Tapes());
        host.Run("wait 2");
        Assert.Equal("Visible = True", host.customerAnimator.parametersSet.Last());
        host.Run("wait 1");
        Assert.NotSame(wrapped, Assert.Single(Wrappables()));
        host.Run("wait 1");
        Assert.Equal(GameState.wrapping, host.manager.currentState);
    }
}
