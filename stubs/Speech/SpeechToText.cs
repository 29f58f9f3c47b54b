// Stand-in for the phone's speech recognizer (a device): what SpeechRecognizer calls. Listening
// ends with the next line the user says (Hear, the start's `hear TEXT`; a line said before
// listening waits for it) with confidence 1, or with "No speech input" after five seconds.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class SpeechToText
{
    private const float LISTEN_TIMEOUT = 5f;

    private static readonly Queue<string> heard = new Queue<string>();
    private static bool listening;
    private static float listenStartTime;
    private static string result = string.Empty;
    private static string confidence = string.Empty;

    /// <summary>What the user says.</summary>
    public static void Hear(string text)
    {
        heard.Enqueue(text);
    }

    public static void StartSpeech()
    {
        listening = true;
        listenStartTime = Time.time;
        result = string.Empty;
        confidence = string.Empty;
    }

    public static void StartSpeechPopup()
    {
        StartSpeech();
    }

    public static string SpeechResult()
    {
        Listen();
        return result;
    }

    public static string getConfidenceScore()
    {
        Listen();
        return confidence;
    }

    public static void reset()
    {
        result = string.Empty;
        confidence = string.Empty;
    }

    public static void MakeToast(string toastMsg)
    {
        Console.WriteLine("toast: " + toastMsg);
    }

    private static void Listen()
    {
        if (!listening)
            return;
        if (heard.Count > 0)
        {
            listening = false;
            result = heard.Dequeue();
            confidence = "1";
        }
        else if (Time.time - listenStartTime >= LISTEN_TIMEOUT)
        {
            listening = false;
            result = "No speech input";
            confidence = "0";
        }
    }
}
