/*
 * Checks three behaviours by driving the engine directly or through the scripted runner: speech
 * that calls back after an estimated duration, debug prints shown in a tagged text element, and
 * the fade over the face while connecting. Frames advances the engine a fixed number of steps, so
 * the speech timing is measured in steps rather than in wall-clock time. Each test sets up its
 * settings before loading a scene.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PartTests
{
    /// <summary>
    /// Runs count engine steps one after another; a count of zero or less runs none.
    /// </summary>
    private static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
            Engine.Step();
    }

    [Fact]
    public void SayTextSpeaksAndCallsBackOnceTheEstimatedTimeHasPassed()
    {
        App.Fresh();
        // The current writer is kept so it can be put back once the spoken line has been captured
        // in output.
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        Engine.LoadScene("MobBobStartMenu");
        SpeechControl speech = new GameObject("Speech").AddComponent<SpeechControl>();
        int calls = 0;
        // The callback only counts its calls, so the test can tell whether it ran not at all, once
        // or more than once.
        SpeechControl.GetInstance().SayText("Hello there", () => calls++);
        Assert.True(speech.IsSayInProgress());
        // After 15 steps the callback has not run, and after 45 it has run once, so the estimated
        // time for this text falls between those two step counts.
        Frames(15);
        Assert.Equal(0, calls);
        Frames(30);
        Engine.Quit();
        Console.SetOut(console);
        Assert.Equal(1, calls);
        Assert.False(speech.IsSayInProgress());
        Assert.Contains("says: Hello there", output.ToString());
    }

    [Fact]
    public void DebugPrintWritesToTheDebugTextOnlyWhenPrintsAreOn()
    {
        App.Settings(AppSettings.SkipConnectSetting, "true");
        AppUtilities.DebugPrintsEnabled = true;
        Engine.LoadScene("MobBobMain");
        Frames(1);
        // The expected "hi" shows that leading and trailing spaces and the newline are trimmed
        // before display.
        AppUtilities.DebugPrint("  hi \n");
        Assert.Equal("hi", GameObject.FindGameObjectWithTag("DebugText").GetComponent<Text>().text);

        AppUtilities.DebugPrintsEnabled = false;
        Engine.LoadScene("MobBobMain");
        Frames(1);
        // With prints off, the reloaded scene has no object carrying the DebugText tag, so the
        // lookup returns null.
        Assert.Null(GameObject.FindGameObjectWithTag("DebugText"));
        Engine.Quit();
    }

    [Fact]
    public void ConnectingFadesOutThenFadesInOverTheFace()
    {
        App.Settings(AppSettings.BluetoothType, "btle");
        string[] lines = { "wait 0.1", "click ConnectBluno", "wait 1" };
        // Adds twelve snapshots 0.2 seconds apart, about 2.4 seconds of samples after the connect
        // click.
        for (int i = 0; i < 12; i++)
            lines = lines.Concat(new[] { "look", "wait 0.2" }).ToArray();
        // Skip(1) drops the text before the first scene header, so each entry is one snapshot.
        string[] looks = App.Run("MobBobMain", lines).Split("--- MobBobMain").Skip(1).ToArray();
        // Keeps the alpha from snapshots that show both the menu button and a fade; the greedy
        // first group means the value after the last ", " is taken, so "Fade RGBA(0.000, 0.000,
        // 0.000, 0.750)" gives 0.75, parsed invariantly so the decimal point works in any locale.
        float[] overFace = looks.Where(l => l.Contains("ShowMenu [button]") && l.Contains("  Fade RGBA"))
            .Select(l => float.Parse(Regex.Match(l, @"  Fade RGBA\(.*, (.*)\)").Groups[1].Value, CultureInfo.InvariantCulture)).ToArray();
        // At least one snapshot shows a fade without the menu, which is the fade-out before the
        // face appears.
        Assert.Contains(looks, l => l.Contains("  Fade RGBA") && !l.Contains("ShowMenu"));
        Assert.True(overFace.Length >= 4);
        Assert.True(overFace[0] > 0.8f && overFace.Last() < 0.3f);
        // OrderByDescending is stable, so equality here means the alpha never rises from one
        // sample to the next.
        Assert.Equal(overFace.OrderByDescending(a => a), overFace);
        Assert.Contains("ShowMenu [button]", looks.Last());
        Assert.DoesNotContain("  Fade RGBA", looks.Last());
    }
}
