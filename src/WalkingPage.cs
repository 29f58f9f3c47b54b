/*
 * Handles the buttons of a manual walking page: each direction button, when the robot counts as
 * free, sets a happy face, speaks a random line and sends a movement command with a count of 2.
 * Whether free depends on the robot's CommandInProgress flag is read from PlayerPrefs each time
 * the page activates. The stop button speaks and sends Stop without any check.
 */
using UnityEngine;
using UnityEngine.UI;

using OpenCVForUnity;

public class WalkingPage : MenuPage
{
    private string[] forwardLines = 
    {
        "Walking forward.",
        "OK. Here I come.",
        "Full steam ahead."
    };

    private string[] backwardLines = 
    {
        "Walking backwards.",
        "Let me just back up a little.",
        "I'm backing up."
    };

    private string[] leftLines = 
    {
        "Turning to my left.",
        "Let's try going this way.",
        "OK. Left it is."
    };

    private string[] rightLines = 
    {
        "Turning to my right.",
        "Let's see what's over there.",
        "Right? Right."
    };

    private MobBobMain MobBobMainRef;

    private bool useResponseCode = true;

    // Use this for initialization
    void Start ()
    {
        MobBobMainRef = FindObjectOfType<MobBobMain>();    
    }
    
    private void SayRandomLine(string[] lines)
    {
        int numLines = lines.Length;
        // The index runs from 0 to Length-1, since int Random.Range excludes its upper bound.
        int lineNdx = Random.Range(0, numLines);
        MobBobMainRef.SayText(lines[lineNdx]);
    }

    public override void Activate()
    {
        string resp = PlayerPrefs.GetString(AppSettings.WaitForMobBobResponseCodes, "true");
        // Any stored value other than "true" lets every button press go through, even while the
        // robot reports a command in progress.
        useResponseCode = (resp == "true");

        // Shows the page object directly without calling base.Activate.
        gameObject.SetActive(true);
    }

    public void StopButton()
    {
        MobBobMainRef.SayText("Stopping.");
        // Sent without checking CommandInProgress.
        MobBob.GetInstance().Stop();
    }

    public void ForwardButton()
    {
        // Same as !useResponseCode || !CommandInProgress: with response codes off every press is
        // sent; otherwise a press during a running command is ignored.
        if ((useResponseCode && !MobBob.GetInstance().CommandInProgress) || (!useResponseCode))
        {
            MobBobMainRef.SetFaceHappy();
            SayRandomLine(forwardLines);
            MobBob.GetInstance().Forward(2);
        }
    }

    public void BackwardButton()
    {
        if ((useResponseCode && !MobBob.GetInstance().CommandInProgress) || (!useResponseCode))
        {
            MobBobMainRef.SetFaceHappy();
            SayRandomLine(backwardLines);
            MobBob.GetInstance().Backward(2);
        }
    }

    public void LeftButton()
    {
        if ((useResponseCode && !MobBob.GetInstance().CommandInProgress) || (!useResponseCode))
        {
            MobBobMainRef.SetFaceHappy();
            SayRandomLine(leftLines);
            MobBob.GetInstance().Left(2);
        }
    }

    public void RightButton()
    {
        if ((useResponseCode && !MobBob.GetInstance().CommandInProgress) || (!useResponseCode))
        {
            MobBobMainRef.SetFaceHappy();
            SayRandomLine(rightLines);
            MobBob.GetInstance().Right(2);
        }
    }
}
