/*
 * Plays touch gestures on each view mode through SceneTest's helpers and command strings, then
 * checks the camera, mesh and layout state they leave behind. The frame counts are set against
 * one-second tweens at 60 frames per second. 65 frames lets such a tween finish, while 30 to 50
 * frames catch it midway. The mode-specific handlers are driven only through gestures, so each
 * assertion states what a gesture must produce.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class TouchTests : SceneTest
{
    [Fact]
    public void SphereDragTurnsWithInertiaAndThePitchSpringsBack()
    {
        var cam = MainCamera(1).transform;
        Drag(960, 800, 1020, 800);          // 5 degrees a frame, eased down to 1 over 1 s
        Run("frames 70");
        // After 70 frames the one-second ease is over, so the yaw step per frame has settled at
        // rMaxSpeed.
        Assert.Equal(1, TurnInOneFrame(cam), 2);
        Drag(960, 200, 1020, 200);          // below the middle of the flat view: the other way
        Run("frames 70");
        Assert.Equal(-1, TurnInOneFrame(cam), 2);

        // A 1200-pixel drag down tries to pitch past the horizon and is clamped to 0. The bounce
        // setting of 2 sets the length of the spring back from there.
        Run("SetSphereBounce 2", "touch Began 960 900", "touch Moved 960 -300");
        Assert.Equal(0, cam.eulerAngles.x, 2);        // held at the horizon
        Run("touch Ended 960 -300", "frames 60");
        Assert.InRange(cam.eulerAngles.x, 10, 40);     // 2 s back to fov/2
        Run("frames 65");
        // With fov 90 the resting pitch is fov/2, which is 45.
        Assert.Equal(45, cam.eulerAngles.x, 2);

        LiftOneThenMove(900, 100, 960, 1000);            // the finger left moves from where it is
        Assert.Equal(45, cam.eulerAngles.x, 0);
    }

    [Fact]
    public void SphereSpreadGoesToPerspectiveAndZoomsWithinSphereFov()
    {
        var cam = MainCamera(1);
        var pCtrl = Find(1, "sphere").GetComponent<ProjectionCtrl>();
        // Narrows the zoom limit to 50 so that the fov clamp can be checked.
        Run("SetSphereFov 50");
        Pinch(300, 500);
        Run("frames 50");
        // At 50 frames the one-second tilt is still running, so the view is mid-switch and still
        // orthographic.
        Assert.True(pCtrl._changing && cam.orthographic);
        Run("frames 15");
        Assert.False(pCtrl._changing || cam.orthographic);
        Assert.Equal(45, cam.transform.eulerAngles.x, 2);
        SpringBackThenDrag(960, 540);                    // the drag stops the pinch's spring back
        Assert.Equal(45 + 160 / 12f, cam.transform.eulerAngles.x, 2);
        Run("touch Ended 960 700");

        Pinch(300, 1300, 3);
        // A large spread drives fov down to the bound of 50 set above and no further.
        Assert.Equal(50, cam.fieldOfView);
        Pinch(1300, 300, 3);
        // Closing the fingers fully returns fov to exactly 90, which puts the sphere view back in
        // state 1.
        Assert.Equal(90, cam.fieldOfView);
        // Because of that, this pinch-in switches to orthographic instead of widening further.
        Pinch(500, 300);
        Run("frames 65");
        Assert.True(cam.orthographic);
        Assert.Equal(90, cam.transform.eulerAngles.x, 2);

        Pinch(1300, 300, 3);
        Assert.Equal(5, cam.orthographicSize);        // twice its base, then back on release
        Run("frames 65");
        // The shrink-back from twice the base size takes one second.
        Assert.Equal(2.5f, cam.orthographicSize);
    }

    [Fact]
    public void CylinderSpinsTheTextureAndUnrollsIntoASheet()
    {
        Run("SetShowMode PM_CYLINDER");
        var cyl = Find(2, "cylinder (1)");
        var mat = cyl.GetComponent<MeshRenderer>().material;
        var mesh = cyl.GetComponent<MeshFilter>().mesh;
        Drag(900, 500, 1000, 500);
        Run("frames 70");
        float s = mat.floats["_RotateSpeed"];
        Run("frames 1");
        Assert.Equal(30 * 0.0008f, mat.floats["_RotateSpeed"] - s, 5);    // a fast release eased to 30

        Drag(900, 500, 900, 520);           // too slow to unroll
        Run("frames 65");
        // A 20-pixel drag leaves the cylinder rolled, so its mesh still reaches only 50 in x.
        Assert.Equal(50, mesh.vertices.Max(v => v.x), 2);

        Drag(900, 500, 900, 540);
        Run("frames 65");
        // A 40-pixel drag unrolls it: the x extent grows to 50π, z flattens to 50, and the object
        // is rescaled and tilted.
        Assert.Equal(50 * Mathf.PI, mesh.vertices.Max(v => v.x), 1);
        Assert.Equal(50, mesh.vertices.Min(v => v.z), 2);
        Assert.Equal(0.03f, cyl.localScale.x, 4);
        Assert.Equal(330, cyl.eulerAngles.x, 2);

        Pinch(500, 300);
        Run("frames 65");
        // The pinch-in rolls it back into a cylinder at its original scale and tilt.
        Assert.Equal(50, mesh.vertices.Max(v => v.x), 2);
        Assert.Equal(-50, mesh.vertices.Min(v => v.z), 2);
        Assert.Equal(0.02f, cyl.localScale.x, 4);
        Assert.Equal(0, cyl.eulerAngles.x, 2);

        LiftOneThenMove(400, 300, 1400, 900);            // no jump from before the pinch to unroll it
        Run("frames 65");
        // The remaining finger's move after the lift must not unroll the sheet, so the scale stays
        // 0.02.
        Assert.Equal(0.02f, cyl.localScale.x, 4);
    }

    [Fact]
    public void NavDragPinchMaskAndTapToLook()
    {
        Run("SetShowMode PM_NAV");
        var cam = MainCamera(3);
        var t = cam.transform;
        Drag(900, 540, 960, 540);
        // The yaw changes while the right axis stays level, and the forward vector keeps a
        // 45-degree downward pitch.
        Assert.NotEqual(0, t.eulerAngles.y, 1);                  // a level turn
        Assert.Equal(0, t.right.y, 3);
        Assert.Equal(-Mathf.Sin(Mathf.PI / 4), t.forward.y, 3);
        Run("touch Began 960 540", "touch Moved 960 1800");
        // A far drag up is clamped at straight down, and the far drag down after it is clamped at
        // the horizon.
        Assert.Equal(90, t.eulerAngles.x, 2);
        Run("touch Moved 960 600");
        Assert.Equal(0, t.eulerAngles.x, 2);
        Run("touch Ended 960 600", "frames 65");
        // With fov 90, the release springs the pitch back to 45.
        Assert.Equal(45, t.eulerAngles.x, 2);
        SpringBackThenDrag(960, 540);
        Assert.Equal(45 + 160 / 12f, t.eulerAngles.x, 2);
        Run("touch Ended 960 700");
        LiftOneThenMove(300, 100, 960, 1000);
        Assert.Equal(45 + 161 / 12f, t.eulerAngles.x, 2);

        Pinch(300, 1300, 5);
        // This view zooms down to 30 degrees and back out to 90.
        Assert.Equal(30, cam.fieldOfView);
        Pinch(1300, 300, 5);
        Assert.Equal(90, cam.fieldOfView);

        var mask = Find(3, "mask").GetComponent<MeshFilter>().mesh;
        // The overview mask has 80 vertices, all at a distance of 2.5 from its origin.
        Assert.Equal(80, mask.vertexCount);
        Assert.All(mask.vertices, v => Assert.Equal(2.5f, v.magnitude, 3));

        Run("touch Began 1740 180", "touch Ended 1740 180");     // the middle of the overview
        // A tap on the overview's centre points the camera straight down.
        Assert.Equal(-1, t.forward.y, 3);
    }

    [Fact]
    public void NavMixTurnsAndZoomsTheTouchedCameraAlone()
    {
        Run("SetShowMode PM_NAVMIX");
        var cams = new[] { Find(6, "Imm Camera 0"), Find(6, "Imm Camera 1") }.Select(c => c.GetComponent<Camera>()).ToArray();
        Drag(1300, 500, 1360, 500);
        Run("frames 5");
        // The touched camera's yaw moves off 180, while the other camera stays at 0.
        Assert.NotEqual(180, cams[1].transform.eulerAngles.y, 1);
        Assert.Equal(0, cams[0].transform.eulerAngles.y, 2);
        Assert.Equal(0, Find(6, "mask").GetComponent<MeshFilter>().mesh.vertexCount);   // cleared once the finger lifts
        SpringBackThenDrag(1300, 540);
        Assert.Equal(45 + 160 / 12f, cams[1].transform.eulerAngles.x, 2);
        Run("touch Ended 1300 700");
        LiftOneThenMove(1200, 650, 1450, 400);
        Assert.Equal(45 + 161 / 12f, cams[1].transform.eulerAngles.x, 2);

        Pinch(100, 300, 1, 1320, 900);
        // One frame of a 200-pixel spread at 1/60 s takes 200/60 degrees off the fov of the camera
        // under the fingers alone.
        Assert.Equal(90 - 200 / 60f, cams[0].fieldOfView, 2);
        Assert.Equal(90, cams[1].fieldOfView);

        Run("touch Began 780 720", "touch Ended 780 720");       // the middle of the map
        Assert.Equal(-1, cams[0].transform.forward.y, 3);

        var tr = Find(6, "TR Camera").GetComponent<Camera>();
        Assert.Equal((1 - 0.5625f) / 2 + 0.5625f, tr.rect.x, 3);              // right of the panel
        Run("screen 1080 1920", "frames 7");
        // In portrait the layout changes: the immersive cameras start two thirds across, the TR
        // camera sits above the panel, and the Nav camera moves to x -1/3.
        Assert.Equal(2 / 3f, cams[0].rect.x, 3);
        Assert.Equal((1 - 1.1f * 0.5625f) / 2 + 1.1f * 0.5625f, tr.rect.y, 3);  // above the panel
        Assert.Equal(-1 / 3f, Find(6, "Nav Camera").GetComponent<Camera>().rect.x, 3);
    }

    [Fact]
    public void WideAngleSwitchesPansBouncesDriftsAndZooms()
    {
        Run("SetShowMode PM_WIDEANGLE", "SetWideAngleBounce 0.5", "SetWideAngleSpeed 1");
        var cam = MainCamera(7);
        var t = cam.transform;
        Pinch(300, 500);
        Run("frames 65");
        Assert.False(cam.orthographic);

        Run("touch Began 900 540", "touch Moved 1800 540");
        Assert.Equal(285, t.eulerAngles.y, 2);          // held at 75 degrees
        Run("touch Ended 1800 540", "frames 30");         // back to the middle in 0.5 s, then drifting
        // After 30 frames of the 0.5 s return the yaw is back near the middle, and the tour then
        // drifts it by one degree a frame.
        Assert.InRange(t.eulerAngles.y, 0, 2);
        Assert.Equal(-1, TurnInOneFrame(t), 2);
        Run("SetWideAngleTour false");
        // Turning the tour off stops the drift, and turning it back on drifts the other way.
        Assert.Equal(0, TurnInOneFrame(t), 3);
        Run("SetWideAngleTour true");
        Assert.Equal(1, TurnInOneFrame(t), 2);
        LiftOneThenMove(900, 300, 960, 700);
        // The pitch ends at 1/60 degree, so the lift caused no jump.
        Assert.Equal(1 / 60f, t.eulerAngles.x, 3);

        Pinch(300, 1300, 3);
        // The wide-angle fov runs between 30 and 60.
        Assert.Equal(30, cam.fieldOfView);
        Pinch(1300, 300, 3);
        Assert.Equal(60, cam.fieldOfView);
        Pinch(500, 300);
        Run("frames 65");
        Assert.True(cam.orthographic);

        Pinch(1300, 300, 3);
        // The orthographic zoom caps at twice the base of 2.5 / aspect, then shrinks back to that
        // base.
        Assert.Equal(2 * 2.5f / cam.aspect, cam.orthographicSize, 4);
        Run("frames 65");
        Assert.Equal(2.5f / cam.aspect, cam.orthographicSize, 4);
    }

    [Fact]
    public void NavSphereSlidesTheOverviewInAndOutWithThePerspective()
    {
        Run("SetShowMode PM_NAVSPHERE");
        var cam = MainCamera(9);
        var nav = Find(9, "Nav Camera").GetComponent<Camera>();
        // The overview starts off screen while the view is orthographic.
        Assert.Equal(new Rect(1, -1, 1, 1), nav.rect);
        Drag(900, 800, 960, 800);
        // A drag on the upper half of the flat view yaws only, leaving the pitch at straight down.
        Assert.Equal(90, cam.transform.eulerAngles.x, 2);       // the flat view turns about its middle

        Pinch(300, 500);
        Run("frames 30");
        // Midway through the switch, the overview is sliding in from the right.
        Assert.InRange(nav.rect.x, 0.82f, 0.99f);
        Run("frames 35");
        Assert.False(cam.orthographic);
        Assert.Equal(45, cam.transform.eulerAngles.x, 2);
        // Once fully in, the overview's width equals one third of the screen height.
        Assert.Equal(1 - (1 / 3f) / cam.aspect, nav.rect.x, 3);
        SpringBackThenDrag(960, 540);
        Assert.Equal(45 + 160 / 12f, cam.transform.eulerAngles.x, 2);
        Run("touch Ended 960 700");
        LiftOneThenMove(300, 100, 960, 1000);
        Assert.Equal(45 + 161 / 12f, cam.transform.eulerAngles.x, 2);

        Run("touch Began 1740 180", "touch Ended 1740 180");
        Assert.Equal(-1, cam.transform.forward.y, 3);
        Assert.Equal(80, Find(9, "mask").GetComponent<MeshFilter>().mesh.vertexCount);

        Pinch(500, 300);
        Run("frames 65");
        Assert.True(cam.orthographic);
        // Switching back to orthographic slides the overview out to its starting rect.
        Assert.Equal(new Rect(1, -1, 1, 1), nav.rect);
    }
}
