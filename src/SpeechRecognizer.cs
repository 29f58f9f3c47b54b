/*
 * Static pass-through to SpeechToText: each method forwards its call unchanged and returns that
 * call's result, so callers use one class for recognition, results and toasts.
 */
using UnityEngine;

public class SpeechRecognizer
{
	public static void StartSpeech()
	{
		SpeechToText.StartSpeech();
	}

	public static void StartSpeechPopup()
	{
		SpeechToText.StartSpeechPopup();
	}

	public static string SpeechResult() 
	{
		return SpeechToText.SpeechResult();
	}

	public static string getConfidenceScore ()
	{
		return SpeechToText.getConfidenceScore ();
	}
	
	public static void reset()
	{
		SpeechToText.reset();
	}
	
	public static void MakeToast(string toastMsg)
	{
		SpeechToText.MakeToast(toastMsg);
	}
}
