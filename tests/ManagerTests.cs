/*
 * Checks mode switching, screen orientation, overview window sizing and mesh cropping through the
 * scene harness that SceneTest provides. Each test drives the scene with Run command strings, then
 * looks up mode objects with Find and MainCamera and asserts on their state. The modes are indices
 * 0 to 9 of Scene.modes. A check that exactly one mode is showing compares the indices of the
 * active objects with a one-element array.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ManagerTests : SceneTest
{
    [Fact]
    public void StartShowsTheDefaultModeAloneWithEveryModeInitialised()
    {
        // Only mode 1 may be active after start.
        Assert.Equal(new[] { 1 }, Enumerable.Range(0, 10).Where(i => Scene.modes[i].activeSelf));
        Assert.Same(MainCamera(1), Camera.main);
        // Every mode was on once: the cylinder was built and the mixed layout set, though never shown.
        Assert.Equal(20301, Find(2, "cylinder (1)").GetComponent<MeshFilter>().mesh.vertexCount);
        Assert.Equal((1 - 0.5625f) / 2 + 0.5625f * 2 / 3, Find(6, "Imm Camera 1").GetComponent<Camera>().rect.x, 3);
    }

    [Fact]
    public void SetShowModeShowsThatModeAloneAndTheButtonStepsOnWrapping()
    {
        Run("SetShowMode PM_NAVSPHERE");
        Assert.Equal(new[] { 9 }, Enumerable.Range(0, 10).Where(i => Scene.modes[i].activeSelf));
        // Mode 9 is the last one, so the button wraps to 0 and then steps on to 1.
        Run("click 切换模式");
        Assert.Equal(new[] { 0 }, Enumerable.Range(0, 10).Where(i => Scene.modes[i].activeSelf));
        Run("click 切换模式");
        Assert.True(Scene.modes[1].activeSelf);

        // An unknown mode name falls back to mode 0 rather than keeping the current mode.
        Run("SetShowMode PM_UNKNOWN");
        Assert.Equal(new[] { 0 }, Enumerable.Range(0, 10).Where(i => Scene.modes[i].activeSelf));
    }

    [Fact]
    public void SetOrientationTurnsTheScreenAndTheHandlerLaysOutAgain()
    {
        Run("SetShowMode PM_CYLINDER");
        var cam = MainCamera(2);
        // Landscape base size of the cylinder view. In portrait it is divided by the aspect, as
        // SphereTouch does with 2.5.
        Assert.Equal(1.5f, cam.orthographicSize, 3);

        // The frames let the orientation change reach the screen and the handler lay out again
        // before the asserts.
        Run("SetOrientation 7", "frames 10");
        Assert.Equal(1920, Screen.width);

        Run("SetOrientation 1", "frames 6");
        Assert.True(Screen.width < Screen.height);
        Assert.Equal(1.5f / cam.aspect, cam.orthographicSize, 3);
    }

    [Fact]
    public void SetNavWindowSizeResizesBothOverviews()
    {
        // The malformed second value is ignored, so both overviews keep the 0.5 size.
        Run("SetNavWindowSize 0.5", "SetNavWindowSize x");
        foreach (int mode in new[] { 3, 9 })
        {
            var nav = Find(mode, "Nav Camera").GetComponent<Camera>();
            Assert.Equal(1 - 0.5f / (16f / 9), nav.rect.x, 3);
            Assert.Equal(-0.5f, nav.rect.y, 3);
        }
    }

    [Fact]
    public void SetWideAngleWHCropsTheWideAngleMesh()
    {
        Run("SetShowMode PM_WIDEANGLE");
        var mesh = Find(7, "sphere2 (6)").GetComponent<MeshFilter>().mesh;
        var before = mesh.uv;

        // A single value is rejected silently: nothing is logged and the UVs are unchanged.
        var (log, _) = Capture("SetWideAngleWH 1069");
        Assert.Equal("", log);
        Assert.Equal(before, mesh.uv);

        Run("SetWideAngleWH 2,1");
        var uv = mesh.uv;
        var v = mesh.vertices;
        // The expected UVs come from a fresh built-in sphere primitive, so the wide-angle mesh is
        // taken to share its vertex order.
        var original = GameObject.CreatePrimitive(PrimitiveType.Sphere).GetComponent<MeshFilter>().mesh.uv;
        for (int i = 0; i < uv.Length; i++)
        {
            // With 2,1 each v is stretched by 2 about 0.5. Vertices whose v leaves the range 0 to
            // 1 collapse to one point, and the rest stay off the z axis.
            Assert.Equal(original[i].y * 2 - 0.5f, uv[i].y, 4);
            if (uv[i].y < 0 || uv[i].y > 1)
                Assert.Equal(new Vector3(0, 0, 0.1f), v[i]);
            else
                Assert.NotEqual(0, v[i].x * v[i].x + v[i].y * v[i].y);
        }
    }

    [Fact]
    public void CutsScaleTheirMeshesUVsAboutTheCentreAndCompound()
    {
        string[] spheres = { "3/sphere (2)", "5/sphere (4)", "6/sphere (5)", "1/sphere", "9/sphere (8)" };
        string[] flats = { "2/cylinder (1)", "4/plane (3)", "4/plane (3.1)", "6/plane (5)", "8/plane (7)" };
        // A path is a mode digit, a slash and the object name. The digit is read from the first
        // character alone, so only modes 0 to 9 fit.
        Mesh M(string p) => Find(p[0] - '0', p.Substring(2)).GetComponent<MeshFilter>().mesh;
        var all = spheres.Concat(flats).Append("7/sphere2 (6)").ToArray();
        var before = all.ToDictionary(p => p, p => M(p).uv);

        // The two CutSphere calls compound, and the malformed last call must change nothing.
        Run("CutSphere 0.8", "CutSphere 0.8", "CutWideAngle 0.5", "CutCylinder 2", "CutSphere bad");

        foreach (var p in all)
        {
            // Spheres scale by 0.8 × 0.8, the flat meshes by 2 and the wide-angle sphere by 0.5,
            // all about the UV centre.
            float f = spheres.Contains(p) ? 0.64f : flats.Contains(p) ? 2 : 0.5f;
            var uv = M(p).uv;
            for (int i = 0; i < uv.Length; i++)
            {
                // Example: a u of 0.75 on a sphere becomes 0.5 + 0.25 × 0.64 = 0.66.
                Assert.Equal(0.5f + (before[p][i].x - 0.5f) * f, uv[i].x, 4);
                Assert.Equal(0.5f + (before[p][i].y - 0.5f) * f, uv[i].y, 4);
            }
        }
    }
}
