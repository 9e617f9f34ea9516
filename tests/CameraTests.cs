/*
 * Builds a throwaway orthographic camera with an RTS_Camera component and drives it through
 * simulated axis and key input for a number of frames. The tests check keyboard panning and
 * zooming, clamping to the map limits, and easing towards a target. Each test puts back
 * Time.timeScale and any axis it set, and destroys its objects in a finally block, because the
 * booted game is shared with every other test.
 */
using RTS_Cam;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class CameraTests
{
    readonly BootedGame game;
    public CameraTests(BootedGame game) { this.game = game; }

    [Fact]
    public void RtsCameraMovesAndZoomsByItsSettings()
    {
        var go = new GameObject("TestCamera");
        var camera = go.AddComponent<Camera>();
        camera.orthographic = true;
        go.transform.position = new Vector3(0, 0, -10);
        var rts = go.AddComponent<RTS_Camera>();
        // The map limits and the screen-edge input are both turned off, so only the keyboard input
        // moves the camera and nothing clamps or adds to it.
        rts.limitMap = false;
        rts.useScreenEdgeInput = false;
        rts.keyboardMovementSpeed = 6f;
        float timeScale = Time.timeScale;
        // A time scale of 1 makes each frame's deltaTime the plain frame time that the expected
        // distances below are worked out from.
        Time.timeScale = 1f;
        try
        {
            Engine.SetAxis("Horizontal", 1f);
            Engine.SetKey(KeyCode.Q, true);
            // The axis and Q are held for 31 frames and then released; the x range allows for the
            // frames around the input changing.
            Engine.RunFrames(31);
            Engine.SetAxis("Horizontal", 0f);
            Engine.SetKey(KeyCode.Q, false);
            // One more frame after release lets the camera see the input go back to zero before it
            // is measured.
            Engine.RunFrames(1);
            // 30 frames of 1/60 s at speed 6 move 3 units right; zooming out for 0.5 s at
            // sensitivity 2 takes zoomPos from 0.5 to its top of 1, so the size reaches maxSize.
            Assert.InRange(go.transform.position.x, 2.7f, 3.3f);
            Assert.Equal(0f, go.transform.position.y, 3);
            Assert.Equal(-10f, go.transform.position.z, 3);
            Assert.Equal(rts.maxSize, camera.orthographicSize, 3);
        }
        finally
        {
            Time.timeScale = timeScale;
            Object.Destroy(go);
        }
    }

    [Fact]
    public void RtsCameraKeepsTheViewInsideTheMapLimits()
    {
        var go = new GameObject("TestCamera");
        var camera = go.AddComponent<Camera>();
        camera.orthographic = true;
        var rts = go.AddComponent<RTS_Camera>();
        rts.useScreenEdgeInput = false;
        // The camera starts far outside the default limits, at (100, -100), so the clamp has to
        // pull it in on both axes.
        go.transform.position = new Vector3(100, -100, -10);
        try
        {
            Engine.RunFrames(2);
            // The view's half extents (size, size * aspect) stay inside limitX 0..30 and limitY -30..0.
            float size = camera.orthographicSize, aspect = Screen.width * 1f / Screen.height;
            // For example, with limitXMax 30, a size of 5 and an aspect of 16/9, x clamps to 30 −
            // 5 × 16/9 ≈ 21.11.
            Assert.Equal(rts.limitXMax - size * aspect, go.transform.position.x, 3);
            // With the same size of 5, y clamps to limitYMin + size = -30 + 5 = -25.
            Assert.Equal(rts.limitYMin + size, go.transform.position.y, 3);
            Assert.Equal(-10f, go.transform.position.z, 3);
        }
        finally
        {
            Object.Destroy(go);
        }
    }

    [Fact]
    public void RtsCameraEasesTowardsItsTargetInsteadOfMoving()
    {
        var go = new GameObject("TestCamera");
        go.AddComponent<Camera>().orthographic = true;
        go.transform.position = new Vector3(0, 0, -10);
        var rts = go.AddComponent<RTS_Camera>();
        rts.limitMap = false;
        rts.useScreenEdgeInput = false;
        var target = new GameObject("TestTarget");
        target.transform.position = new Vector3(12, -6, 0);
        float timeScale = Time.timeScale;
        Time.timeScale = 1f;
        try
        {
            // One frame before SetTarget lets the component start up first.
            Engine.RunFrames(1);
            rts.SetTarget(target.transform);
            // The Horizontal axis is held while following a target, which shows that keyboard
            // input does not move the camera then.
            Engine.SetAxis("Horizontal", 1f);
            Engine.RunFrames(1);
            // Each frame covers deltaTime * 2 (here 1/30) of the gap; the keyboard is ignored.
            Assert.Equal(12f / 30f, go.transform.position.x, 3);
            Assert.Equal(-6f / 30f, go.transform.position.y, 3);
            Assert.Equal(-10f, go.transform.position.z, 3);
        }
        finally
        {
            Engine.SetAxis("Horizontal", 0f);
            Time.timeScale = timeScale;
            Object.Destroy(go);
            Object.Destroy(target);
        }
    }
}
