using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using OpenCvSharp;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the start's typed lines on a scene, stepping frames without waiting, from a fresh settings
/// folder and a robot that isn't connected; gives what the app printed.
/// </summary>
public static class App
{
    static App()
    {
        Scenes.Register();
    }

    public static void Fresh()
    {
        string dir = Path.Combine(Path.GetTempPath(), "mobbob-tests", Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("MOBBOB_DATA", dir);
        MobBob.GetInstance().Disconnect();
        SimulatedRobot.Reset();
        UnityEngine.WebCamTexture.Source = null;
        AppUtilities.DebugPrintsEnabled = false;
    }

    public static string Run(string scene, params string[] lines)
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try
        {
            Engine.LoadScene(scene);
            Program.Run(new StringReader(string.Join("\n", lines)), false);
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    /// <summary>Fresh settings with these values, as the start menu saves them.</summary>
    public static void Settings(params string[] keyValues)
    {
        Fresh();
        for (int i = 0; i < keyValues.Length; i += 2)
            PlayerPrefs.SetString(keyValues[i], keyValues[i + 1]);
        PlayerPrefs.Save();
    }

    /// <summary>Lines that connect in the main scene over classic Bluetooth and reach the face.</summary>
    public const string ConnectClassic = "wait 0.1\nclick SelectDevice\nclick Connect\nwait 3";

    public static int Count(string output, string line)
    {
        return output.Split('\n').Count(l => l.TrimEnd() == line);
    }

    public static string Folder()
    {
        string dir = Path.Combine(Path.GetTempPath(), "mobbob-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>
    /// Writes what the front camera sees for an upright 240x320 view: turned as the phone's sensor
    /// delivers it (transposed, and with the camera flip off also flipped both ways).
    /// </summary>
    public static string Camera(Mat view, string path, bool flipSetting = false)
    {
        Mat sensor = new Mat();
        Cv2.Transpose(view, sensor);
        if (!flipSetting)
            Cv2.Flip(sensor, sensor, FlipMode.XY);
        Cv2.ImWrite(path, sensor);
        return path;
    }

    /// <summary>An upright view with the test face, 160 pixels across, with its corner at (x, y).</summary>
    public static Mat FaceView(int x, int y)
    {
        Mat view = new Mat(320, 240, MatType.CV_8UC3, new Scalar(160, 160, 160));
        Mat face = Cv2.ImRead(Path.Combine(AppContext.BaseDirectory, "data", "face.png")).Resize(new OpenCvSharp.Size(160, 160));
        face.CopyTo(new Mat(view, new OpenCvSharp.Rect(x, y, 160, 160)));
        return view;
    }

    /// <summary>A folder of views whose face moves by these steps, shown in turn, looping.</summary>
    public static string Moving(int[] xs, int[] ys)
    {
        string dir = Folder();
        for (int i = 0; i < xs.Length; i++)
            Camera(FaceView(xs[i], ys[i]), Path.Combine(dir, i + ".png"));
        return dir;
    }
}

/// <summary>A test that needs OpenCvSharp's native runtime, which is served for linux-x64 only.</summary>
public sealed class VisionFactAttribute : FactAttribute
{
    public VisionFactAttribute()
    {
        if (RuntimeInformation.ProcessArchitecture != Architecture.X64)
            Skip = "no linux-arm64 runtime of OpenCvSharp4 is served";
    }
}
