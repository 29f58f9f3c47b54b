using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Speech recog test page.
/// This Page tests using speech recognition in the MobBob app.
/// </summary>
public class SpeechRecogTestPage : MenuPage {

	private MobBobMain MobBobMainRef;

	public Button StartListenButton;
	public Text ConfidenceText;
	public Text OutputText;

	private bool waitingForSpeechToTextResponse = false;

	void Start() {
		MobBobMainRef = FindObjectOfType<MobBobMain>();
	}

	public override void Activate() {
		base.Activate ();
	}

	/// <summary>
	/// Resetting here drops any pending result, so a late answer isn't shown after the page comes
	/// back.
	/// </summary>
	public override void Deactivate() {
		waitingForSpeechToTextResponse = false;
		ConfidenceText.text = string.Empty;
		OutputText.text = string.Empty;
		StartListenButton.interactable = true;
		base.Deactivate ();
	}

	public void StartSpeechRecog() {
		if (!waitingForSpeechToTextResponse) {
			waitingForSpeechToTextResponse = true;
			SpeechRecognizer.StartSpeech();
			StartListenButton.interactable = false;
		}
	}

	void Update() {
		if (waitingForSpeechToTextResponse) {
			// For checking speech text response.
			string results = SpeechRecognizer.SpeechResult();
			string confidence = SpeechRecognizer.getConfidenceScore();
			
			// SpeechResult is polled every frame; an empty string means no result yet.
			if (results.Length > 0) {
				waitingForSpeechToTextResponse = false;

				ConfidenceText.text = confidence;
				OutputText.text = results;

				
				// Reset speech again for a fresh response.
				SpeechRecognizer.reset();

				// Send response text to speech at the end to test both directions together.
				MobBobMainRef.SayText(results);

				StartListenButton.interactable = true;
			}
		}
	}
}
