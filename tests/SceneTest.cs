using System;
using System.IO;
using System.Linq;
using StbImageWriteSharp;
using UnityEngine;
using Xunit;

// The engine stand-in keeps its state in statics, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts on a new main scene, driven by the example's typed lines.</summary>
public abstract class SceneTest
{
    protected static readonly string dir = Path.Combine(Path.GetTempPath(), "scene-tests-" + Environment.ProcessId);

    // An 8 x 4 gradient whose pixels all differ, so that a flipped or shifted copy shows.
    protected static readonly byte[] rgba = Enumerable.Range(0, 8 * 4 * 4).Select(i => (byte)new[] { i / 4 % 8 * 30, i / 32 * 60, 100, 255 }[i % 4]).ToArray();

    protected static string WritePicture(string name)
    {
        Directory.CreateDirectory(dir);
        string path = Path.Combine(dir, name);
        using (var stream = File.Create(path))
            new ImageWriter().WritePng(rgba, 8, 4, ColorComponents.RedGreenBlueAlpha, stream);
        return path;
    }

    protected SceneTest() => Start();

    // A new main scene and its first frame, with the camera's picture and the device model given.
    protected static void Start(string previewSource = null, string deviceModel = null)
    {
        Environment.SetEnvironmentVariable("PREVIEW_SOURCE", previewSource);
        Environment.SetEnvironmentVariable("DEVICE_MODEL", deviceModel);
        Host.Reset();
        Manager.sphereFov = 30;
        Manager.sphereBounce = 1;
        Manager.wideAngleSpeed = 0.25f;
        Manager.wideAngleBounce = 1;
        Scene.BuildMain();
        Host.Frame();
    }

    protected static void Run(params string[] lines)
    {
        foreach (var line in lines)
            Program.Run(line);
    }

    // One finger from (x0, y0) to (x1, y1) in one move, then lifted.
    protected static void Drag(int x0, int y0, int x1, int y1) =>
        Run($"touch Began {x0} {y0}", $"touch Moved {x1} {y1}", $"touch Ended {x1} {y1}");

    // Two fingers about (cx, cy), from one distance apart to another, held there for moves frames,
    // then lifted.
    protected static void Pinch(int from, int to, int moves = 1, int cx = 960, int cy = 540)
    {
        Run($"touch Began {cx - from / 2} {cy} Began {cx + from / 2} {cy}");
        for (int i = 0; i < moves; i++)
            Run($"touch Moved {cx - to / 2} {cy} Moved {cx + to / 2} {cy}");
        Run($"touch Ended {cx - to / 2} {cy} Ended {cx + to / 2} {cy}");
    }

    // Two fingers land, the first lifts, and the other moves 1 px right and up, then lifts.
    protected static void LiftOneThenMove(int x0, int y0, int x1, int y1) =>
        Run($"touch Began {x0} {y0} Began {x1} {y1}", $"touch Ended {x0} {y0} Stationary {x1} {y1}", $"touch Moved {x1 + 1} {y1 + 1}", $"touch Ended {x1 + 1} {y1 + 1}");

    // A finger at (x, y) tilts the view 11.7 degrees up, a second lands 40 px to its right, both
    // lift (the pitch starts to spring back), and a new finger at once tilts it 25 degrees down
    // and is held there for a frame.
    protected static void SpringBackThenDrag(int x, int y) =>
        Run($"touch Began {x} {y}", $"touch Moved {x} {y - 140}", $"touch Stationary {x} {y - 140} Began {x + 40} {y - 140}",
            $"touch Ended {x} {y - 140} Ended {x + 40} {y - 140}", $"touch Began {x} {y - 140}", $"touch Moved {x} {y + 160}", $"touch Stationary {x} {y + 160}");

    protected static Transform Find(int mode, string name) => Scene.modes[mode].transform.Find(name);
    // How far the yaw turned in one more frame, in degrees, left positive.
    protected static float TurnInOneFrame(Transform t)
    {
        float y = t.eulerAngles.y;
        Run("frames 1");
        return ((y - t.eulerAngles.y) % 360 + 540) % 360 - 180;
    }

    protected static Camera MainCamera(int mode) => Find(mode, "Main Camera").GetComponent<Camera>();

    // What the lines write on standard error (Unity's log) and standard output.
    protected static (string log, string output) Capture(params string[] lines)
    {
        TextWriter err = Console.Error, output = Console.Out;
        var e = new StringWriter();
        var o = new StringWriter();
        Console.SetError(e);
        Console.SetOut(o);
        try { Run(lines); }
        finally { Console.SetError(err); Console.SetOut(output); }
        return (e.ToString(), o.ToString());
    }
}
