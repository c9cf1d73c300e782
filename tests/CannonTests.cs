using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The tests share the engine stand-in's static scene, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class CannonTests
{
    /// <summary>
    /// Holds the same keys for every one of count frames.
    /// </summary>
    static void Frames(int count, params KeyCode[] held)
    {
        for (int i = 0; i < count; i++)
            PlayerLoop.RunFrame(held);
    }

    // Runs one frame and reads back the path that the LineRenderer shows.
    static Vector3[] Preview(CannonScene scene, params KeyCode[] held)
    {
        PlayerLoop.RunFrame(held);
        return Enumerable.Range(0, scene.lineRenderer.positionCount).Select(scene.lineRenderer.GetPosition).ToArray();
    }

    [Fact]
    public void SettingsKeepTheirRangeAndThirtyFramesOfWTiltFiftyDegrees()
    {
        // The out-of-range 80 is held to the setting's top of 50.
        CannonScene scene = new CannonScene("shootForce=80");
        Assert.Equal(50f, scene.config.shootForce);

        // Six frames give 10 degrees and thirty give 50, a steady 5/3 degree per frame.
        Frames(30, KeyCode.W);
        Assert.Equal(MathF.Sin(50f * MathF.PI / 180f), scene.pivotRotCanon.forward.y, 3);
    }

    [Theory]
    [InlineData(KeyCode.W, 1, 1f)]
    [InlineData(KeyCode.S, 1, -1f)]
    [InlineData(KeyCode.D, 0, 1f)]
    [InlineData(KeyCode.A, 0, -1f)]
    public void AimTurnsTheBarrelAndTheMuzzleWithIt(KeyCode key, int axis, float sign)
    {
        CannonScene scene = new CannonScene();
        Frames(6, key);
        Vector3 forward = scene.pivotRotCanon.forward;
        // Axis 0 checks the yaw through forward.x, and axis 1 checks the pitch through forward.y.
        Assert.Equal(sign * MathF.Sin(10f * MathF.PI / 180f), axis == 0 ? forward.x : forward.y, 3);
        // The muzzle rides 1.5 units out along the barrel's forward.
        Assert.True(Vector3.Distance(scene.pivotRotCanon.position + forward * 1.5f, scene.pivotShoot.position) < 1e-4f);
    }

    [Fact]
    public void PreviewStartsAtTheMuzzleAndBouncesOffTheGround()
    {
        CannonScene scene = new CannonScene();
        Vector3[] path = Preview(scene);
        Assert.Equal(scene.pivotShoot.position, path[0]);
        // Finds the first sample lying exactly on the ground; later samples above zero prove a
        // bounce.
        int landing = Array.FindIndex(path, p => p.y == 0);
        Assert.Contains(path.Skip(landing), p => p.y > 0);

        // A bounce keeps 1 - lossForce of the speed, so a higher loss ends the path sooner.
        Vector3[] lossy = Preview(new CannonScene("lossForce=0.9"));
        Assert.True(lossy[^1].z < path[^1].z);

        // Speed is shootForce / bulletMass, after a bounce too: half of both draws the same path.
        Assert.Equal(path, Preview(new CannonScene("shootForce=12.5", "bulletMass=0.5")));
    }

    [Fact]
    public void ShootWalksTheBulletAlongThePreviewWhileAimingWaits()
    {
        CannonScene scene = new CannonScene();
        // Space in the preview frame fires, so the path read back is the one the bullet follows.
        Vector3[] path = Preview(scene, KeyCode.Space);
        Vector3 forward = scene.pivotRotCanon.forward;
        for (int i = 0; i < path.Length; i++)
        {
            Assert.Equal(forward, scene.pivotRotCanon.forward);
            // One sample per frame, with the bullet's height never below 0.5 even where the path
            // touches zero.
            Assert.Equal(new Vector3(path[i].x, Math.Max(0.5f, path[i].y), path[i].z), scene.bullet.position);
            // W and a new Space in flight change nothing until the bullet has arrived.
            PlayerLoop.RunFrame(KeyCode.W, i % 2 == 0 ? KeyCode.Space : KeyCode.W);
        }
        // Once the last sample is passed, W turns the barrel again.
        PlayerLoop.RunFrame(KeyCode.W);
        Assert.NotEqual(forward, scene.pivotRotCanon.forward);
    }

    [Fact]
    public void ArrowsCycleTheCamerasButNotDuringABlend()
    {
        CannonScene scene = new CannonScene();
        // The press turns cameras[1] off, and cameras[2], enabled last, becomes the live camera.
        PlayerLoop.RunFrame(KeyCode.LeftArrow);
        Assert.False(scene.cameras[1].gameObject.activeSelf);
        Assert.Same(scene.cameras[2], scene.brain.ActiveVirtualCamera);

        PlayerLoop.RunFrame();
        // The brain has seen the new live camera, so IsBlending holds and this press is ignored.
        PlayerLoop.RunFrame(KeyCode.LeftArrow);
        Assert.Same(scene.cameras[2], scene.brain.ActiveVirtualCamera);

        // 75 frames outlast the two-second blend.
        Frames(75);
        PlayerLoop.RunFrame(KeyCode.RightArrow);
        Assert.Same(scene.cameras[0], scene.brain.ActiveVirtualCamera);
        Frames(75);
        PlayerLoop.RunFrame(KeyCode.RightArrow);
        Assert.Same(scene.cameras[1], scene.brain.ActiveVirtualCamera);
    }

    [Fact]
    public void EachGizmoToggleDrawsItsView()
    {
        // Reflections along the parabola stay off unless the toggle turns them on; one frame
        // records the gizmos.
        CannonScene Drawn(string toggle)
        {
            CannonScene scene = new CannonScene("drawReflections_Parabolic=false", toggle);
            PlayerLoop.RunFrame();
            return scene;
        }

        Drawn("drawTrayectory_line=false");
        Assert.Empty(Gizmos.lines);
        Assert.Empty(Gizmos.spheres);

        CannonScene line = Drawn("drawTrayectory_line=true");
        Assert.Equal(line.pivotShoot.position, Gizmos.lines[0].from);
        // Turned right, the line ends where the preview hits the ground.
        Frames(6, KeyCode.D);
        // After six frames of D, about 10 degrees to the right, the line's end lies on the ground.
        Assert.Equal(0f, Gizmos.lines[0].to.y);
        Assert.True(Gizmos.lines[0].to.x > 1f);

        CannonScene parabola = Drawn("drawTrayectory_parabolic=true");
        Assert.Equal(parabola.pivotShoot.position, Gizmos.spheres[0].center);

        // The barrel's ray meets the wall's near face at z = 29.5.
        Drawn("drawReflections_Line=true");
        // Line reflection hits are marked with radius-1 spheres, and parabolic ground hits with
        // radius 0.5.
        Assert.Contains(Gizmos.spheres, s => s.radius == 1f && s.center.z == 29.5f);

        Drawn("drawReflections_Parabolic=true");
        Assert.Contains(Gizmos.spheres, s => s.radius == 0.5f && s.center.y == 0f);
    }

    [Fact]
    public void PreviewSeesThroughTheBulletLayerOnly()
    {
        CannonScene scene = new CannonScene();
        // Centred at z = 6 and one unit deep, the block's near face is at z = 5.5; it starts
        // inactive so that the unblocked path can be recorded first.
        GameObject block = CannonScene.Box("Block", new Vector3(0, 1, 6), new Vector3(10, 10, 1));
        block.SetActive(false);
        Vector3[] open = Preview(scene);

        block.SetActive(true);
        // On the Bullet layer the preview ignores the block and draws the same path.
        block.layer = LayerMask.NameToLayer("Bullet");
        Assert.Equal(open, Preview(scene));

        block.layer = 0;
        // On layer 0 the block stops the path at its near face.
        Assert.DoesNotContain(Preview(scene), p => p.z > 5.5f);
    }

    [Fact]
    public void PreviewEndsBelowTheGroundOrAfterAHundredSamples()
    {
        CannonScene scene = new CannonScene();
        scene.ground.SetActive(false);
        Vector3[] falling = Preview(scene);
        // With no ground to bounce on, the path ends at the first sample below zero.
        Assert.True(falling[^1].y < 0 && falling[^2].y >= 0);

        // Fast and 50 degrees up, the shot is still in the air after 100 samples.
        scene.config.shootForce = 50f;
        // 50 / 0.1 gives a speed of 500, twenty times the default 25.
        scene.config.bulletMass = 0.1f;
        Frames(30, KeyCode.W);
        Assert.Equal(100, scene.lineRenderer.positionCount);
    }
}
