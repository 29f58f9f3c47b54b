/*
 * Fades a full-screen image by raising its alpha each frame (fade out) or lowering it (fade in) at
 * fadeOutRate per second. When alpha leaves the 0 to 1 range, it hides the image and runs the
 * optional callback once. Calling a start method mid-fade keeps the current alpha, so the fade
 * reverses from where it is. The new callback replaces any pending one.
 */
using UnityEngine;
using UnityEngine.UI;

public class FadeOutWipe : MonoBehaviour {

	public enum FadeState {
		FadeOut,
		FadeIn,
		Inactive
	};

	private FadeState currFadeState = FadeState.Inactive;

	public Image FadeImage;
	public float fadeOutRate = 1f;

	private float currFadeAlpha;
	private System.Action fadeCompleteCallback;

	private void Awake() {
		currFadeState = FadeState.Inactive;
		fadeCompleteCallback = null;
	}

	private void Update() {
		if (currFadeState == FadeState.FadeOut) {
			// With fadeOutRate 1, a fade-out takes just over one second, since it ends only when
			// alpha passes 1; a rate of 2 halves that time.
			currFadeAlpha += Time.deltaTime * fadeOutRate;
			if (currFadeAlpha > 1f) {
				// The fade is ended before its callback runs, so the callback fires only once and
				// can start a new fade.
				System.Action callback = fadeCompleteCallback;
				fadeCompleteCallback = null;
				currFadeState = FadeState.Inactive;
				FadeImage.gameObject.SetActive(false);
				if (callback != null) {
					callback();
				}
			} else {
				Color fadeColor = new Color(FadeImage.color.r, FadeImage.color.g, FadeImage.color.b, currFadeAlpha);
				FadeImage.color = fadeColor;
			}
		} else if (currFadeState == FadeState.FadeIn) {
			currFadeAlpha -= Time.deltaTime * fadeOutRate;
			if (currFadeAlpha < 0f) {
				System.Action callback = fadeCompleteCallback;
				fadeCompleteCallback = null;
				currFadeState = FadeState.Inactive;
				FadeImage.gameObject.SetActive(false);
				if (callback != null) {
					callback();
				}
			} else {
				Color fadeColor = new Color(FadeImage.color.r, FadeImage.color.g, FadeImage.color.b, currFadeAlpha);
				FadeImage.color = fadeColor;
			}
		}
	}

	public void StartFadeIn(System.Action callback = null) {
		// Alpha resets to 1 only from idle, so switching during a fade-out turns back from the
		// current alpha instead of jumping.
		if (currFadeState == FadeState.Inactive) {
			currFadeAlpha = 1f;
		}
		currFadeState = FadeState.FadeIn;
		fadeCompleteCallback = callback;
		FadeImage.gameObject.SetActive(true);
	}

	public void StartFadeOut(System.Action callback = null) {
		if (currFadeState == FadeState.Inactive) {
			currFadeAlpha = 0f;
		}
		currFadeState = FadeState.FadeOut;
		fadeCompleteCallback = callback;
		FadeImage.gameObject.SetActive(true);
	}
}
