// Stand-in for the phone's text-to-speech engine (a device): what SpeechControl calls. Speaking
// prints `says: TEXT` on the console.
using System;

public static class EasyTTSUtil
{
    public static void Initialize(string language, string callbackObjectName)
    {
    }

    public static void SpeechAdd(string text)
    {
        Console.WriteLine("says: " + text);
    }

    public static void Stop()
    {
    }
}
