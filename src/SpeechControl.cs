using System;
using UnityEngine;
using OpenCVForUnity;

/// <summary>
/// Scene singleton wrapping Easy TTS; it also estimates when speech ends, since completion is timed
/// rather than reported.
/// </summary>
public class SpeechControl : MonoBehaviour
{
    /// <summary>
    /// Seconds of speech assumed per character; a 20-letter line counts as done after 1.2 s.
    /// </summary>
    private const float timePerLetter = 0.06f;

    private bool sayInProgress;
    private float timeToFireEvent;
    private Action sayCompleteCallback;

    // Singleton instance
    private static SpeechControl instance = null;

    //Must be called in scene's Awake() or Start()
    public static SpeechControl GetInstance() {
        // Returns null rather than throwing, so callers must check the result.
        if (instance == null) {
            Debug.LogError("SpeechControl.GetInstance(): No instance of SpeechControl object is in the scene. A GameObject with SpeechControl " +
                           "needs to be placed in the first scene.");
            return null;
        }
        return instance;
    }


    // Called as soon as we are created
    void Awake() {
        // If we don't have an instance of us in the scene, then copy this one
        if (instance == null) {
            instance = this;
            // TTS is set up only by the first instance; later copies are destroyed before they can
            // set it up again.
            EasyTTSUtil.Initialize("en-US", null);
        }
        // If there already is an instance in the scene, then get rid of this copy
        else if (instance != this) {
            Destroy(gameObject);
        }
    }

    // Called by Unity just before we are destroyed
    protected virtual void OnDestroy() {
        // If the instance is still set for this object, then clear it
        if ((instance != null) && (instance == this)) {
            instance = null;
        }
    }

    void OnApplicationQuit() {
        EasyTTSUtil.Stop();
    }

    void Update()
    {
        // Fires only after the estimated end time, not when the audio really stops.
        if (sayInProgress && (Time.time > timeToFireEvent))
        {
            sayInProgress = false;

            if (sayCompleteCallback != null)
            {
                sayCompleteCallback();
            }
        }
    }

    public bool IsSayInProgress()
    {
        return sayInProgress;
    }

    /// <summary>
    /// A new call replaces any pending callback, so the earlier caller's callback never fires.
    /// </summary>
    public void SayText(String text, Action sayFinished = null)
    {
        sayCompleteCallback = sayFinished;

        sayInProgress = true;

        // Empty text gives an end time of now, so the callback fires on the next frame.
        timeToFireEvent = Time.time + (text.Length * timePerLetter);

        EasyTTSUtil.SpeechAdd(text);
    }
}
