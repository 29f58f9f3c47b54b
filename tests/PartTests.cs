using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PartTests
{
    private static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
            Engine.Step();
    }

    [Fact]
    public void SayTextSpeaksAndCallsBackOnceTheEstimatedTimeHasPassed()
    {
        App.Fresh();
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        Engine.LoadScene("MobBobStartMenu");
        SpeechControl speech = new GameObject("Speech").AddComponent<SpeechControl>();
        int calls = 0;
        SpeechControl.GetInstance().SayText("Hello there", () => calls++);
        Assert.True(speech.IsSayInProgress());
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
        AppUtilities.DebugPrint("  hi \n");
        Assert.Equal("hi", GameObject.FindGameObjectWithTag("DebugText").GetComponent<Text>().text);

        AppUtilities.DebugPrintsEnabled = false;
        Engine.LoadScene("MobBobMain");
        Frames(1);
        Assert.Null(GameObject.FindGameObjectWithTag("DebugText"));
        Engine.Quit();
    }

    [Fact]
    public void FadesCallBackOnceAndHideTheImage()
    {
        App.Settings(AppSettings.SkipConnectSetting, "true");
        Engine.LoadScene("MobBobMain");
        FadeOutWipe wipe = UnityEngine.Object.FindObjectOfType<FadeOutWipe>();
        int outs = 0;
        int ins = 0;
        wipe.StartFadeOut(() => outs++);
        Frames(25);
        Assert.True(wipe.FadeImage.gameObject.activeSelf);
        Assert.Equal(0, outs);
        Frames(10);
        Assert.False(wipe.FadeImage.gameObject.activeSelf);
        wipe.StartFadeIn(() => ins++);
        Frames(40);
        Engine.Quit();
        Assert.Equal(1, outs);
        Assert.Equal(1, ins);
        Assert.False(wipe.FadeImage.gameObject.activeSelf);
    }

    [Fact]
    public void SpeechRecognizerPassesThroughToTheRecognizer()
    {
        App.Fresh();
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        SpeechRecognizer.StartSpeechPopup();
        Assert.Equal("", SpeechRecognizer.SpeechResult());
        SpeechToText.Hear("yes please");
        Assert.Equal("yes please", SpeechRecognizer.SpeechResult());
        Assert.Equal("1", SpeechRecognizer.getConfidenceScore());
        SpeechRecognizer.reset();
        Assert.Equal("", SpeechRecognizer.SpeechResult());
        SpeechRecognizer.MakeToast("Listening");
        Console.SetOut(console);
        Assert.Contains("toast: Listening", output.ToString());
    }
}
