/*
 * A menu page whose buttons make the robot play a movement while it shows a happy face and speaks
 * a line. Activate reads the saved response-wait setting into useResponseCode. Each button handler
 * checks that flag against MobBob.GetInstance().CommandInProgress to decide whether to act. When
 * it acts, it may close the menu through the auto-close flag before sending the move. Start must
 * have found MobBobMain before any button is pressed.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnimationPage : MenuPage
{
	private const string autoCloseOnMessage = "AUTO CLOSE: ON";
	private const string autoCloseOffMessage = "AUTO CLOSE: OFF";
	
	private MobBobMain MobBobMainRef;

	/// <summary>
	/// Starts false, and the button label is only written on a toggle, so until the first press the
	/// label is whatever the scene gives it.
	/// </summary>
	private bool autoCloseMenu = false;

    /// <summary>
    /// Refreshed on every Activate, so a change made on the start menu takes effect the next time
    /// this page opens.
    /// </summary>
    private bool useResponseCode = true;

	// Refrences to UI elements
	public Button AutoCloseToggleButton;
	public Text  AutoCloseToggleButtonText;

	// Use this for initialization
	void Start ()
	{
		// Looked up once; every button handler and HandleAutoCloseButton use this reference.
		MobBobMainRef = FindObjectOfType<MobBobMain>();		
	}

	public override void Activate()
	{
        // The setting is stored as a string and defaults to "true" when the key is missing; any
        // other value, even "True", turns waiting off.
        string waitForMobbob = PlayerPrefs.GetString(AppSettings.WaitForMobBobResponseCodes, "true");

        if (waitForMobbob == "true")
        {
            useResponseCode = true;
        }
        else
        {
            useResponseCode = false;
        }

		// The page is shown only after the flag is set, so the first button press already uses the
		// fresh value.
		gameObject.SetActive(true);
	}

	public void ToggleAutoCloseButton()
	{
		// For example, false becomes true and the label then reads "AUTO CLOSE: ON".
		autoCloseMenu = !autoCloseMenu;

		UpdateAutoCloseButtonText();
	}

	private void HandleAutoCloseButton()
	{
		if (autoCloseMenu == true)
		{
			// The handlers call this before sending the move, so the menu hides as the animation
			// starts.
			MobBobMainRef.ShowMenu(false);
		}
	}
	
	private void UpdateAutoCloseButtonText()
	{
		if (autoCloseMenu == true)
		{
			AutoCloseToggleButtonText.text = autoCloseOnMessage;
		}
		else
		{
			AutoCloseToggleButtonText.text = autoCloseOffMessage;
		}
	}

	public void ShakeButton ()
	{
		// When waiting for responses, a press is ignored while a command is in progress: true &&
		// false gives false, and false == useResponseCode is also false. When not waiting, the
		// press always proceeds.
		if ((true == useResponseCode && false == MobBob.GetInstance().CommandInProgress) || false == useResponseCode)
		{
			MobBobMainRef.SetFaceHappy();

            MobBobMainRef.SayText("Watch me twist!");

            HandleAutoCloseButton();

            // The count is passed unchanged; WobbleLeft, WobbleRight and the three leg-shake
            // buttons pass 2 instead of 4.
            MobBob.GetInstance().Shake(4);
		}
	}

	public void BounceButton ()
	{
        if ((true == useResponseCode && false == MobBob.GetInstance().CommandInProgress) || false == useResponseCode)
        {
			MobBobMainRef.SetFaceHappy();

            MobBobMainRef.SayText("Let's bounce!");

            HandleAutoCloseButton();

            MobBob.GetInstance().Bounce(4);
		}
	}

	public void WobbleButton ()
	{
		if ((true == useResponseCode && false == MobBob.GetInstance().CommandInProgress) || false == useResponseCode)
		{
			MobBobMainRef.SetFaceHappy();

			MobBobMainRef.SayText("This is my imitation of a teeter totter!");

			HandleAutoCloseButton();

			MobBob.GetInstance().Wobble(4);
		}
	}

    public void WobbleLeftButton ()
    {
        // Same guard and the same order of face, speech, auto-close and move as the other buttons.
        if ((true == useResponseCode && false == MobBob.GetInstance().CommandInProgress) || false == useResponseCode)
        {
			MobBobMainRef.SetFaceHappy();

            MobBobMainRef.SayText("Tipping to my left.");

            HandleAutoCloseButton();

            MobBob.GetInstance().WobbleLeft(2);
        }
    }

    public void WobbleRightButton ()
    {
        if ((true == useResponseCode && false == MobBob.GetInstance().CommandInProgress) || false == useResponseCode)
        {
			MobBobMainRef.SetFaceHappy();

            MobBobMainRef.SayText("Rocking to my right.");

            HandleAutoCloseButton();

            MobBob.GetInstance().WobbleRight(2);
        }
    }

	public void TapFeetButton ()
	{
        if ((true == useResponseCode && false == MobBob.GetInstance().CommandInProgress) || false == useResponseCode)
        {
			MobBobMainRef.SetFaceHappy();

			MobBobMainRef.SayText("This is my impression of Charlie Chaplin.");

			HandleAutoCloseButton();

			MobBob.GetInstance().TapFeet(4);
		}
	}

	public void TapLeftFootButton ()
	{
        if ((true == useResponseCode && false == MobBob.GetInstance().CommandInProgress) || false == useResponseCode)
        {
			MobBobMainRef.SetFaceHappy();

            MobBobMainRef.SayText("I'm waiting...");

            HandleAutoCloseButton();

            MobBob.GetInstance().TapFootLeft(4);
		}
	}

	public void TapRightFootButton ()
	{
        if ((true == useResponseCode && false == MobBob.GetInstance().CommandInProgress) || false == useResponseCode)
        {
			MobBobMainRef.SetFaceHappy();

            MobBobMainRef.SayText("Patience is not my strong point...");

            HandleAutoCloseButton();

            MobBob.GetInstance().TapFootRight(4); 
		}
	}

	public void ShakeLegsButton ()
	{
        if ((true == useResponseCode && false == MobBob.GetInstance().CommandInProgress) || false == useResponseCode)
        {
			MobBobMainRef.SetFaceHappy();

			MobBobMainRef.SayText("Is this how you do the Hokey Pokey?");

			HandleAutoCloseButton();

            // Uses 2 like the other leg shakes, while the foot taps use 4.
            MobBob.GetInstance().ShakeLegs(2);
		}
	}

	public void ShakeLeftLegButton ()
	{
        if ((true == useResponseCode && false == MobBob.GetInstance().CommandInProgress) || false == useResponseCode)
        {
			MobBobMainRef.SetFaceHappy();

			MobBobMainRef.SayText("I'm getting a cramp in that leg...");

			HandleAutoCloseButton();

            MobBob.GetInstance().ShakeLeftLeg(2);
		}
	}

	public void ShakeRightLegButton ()
	{
        if ((true == useResponseCode && false == MobBob.GetInstance().CommandInProgress) || false == useResponseCode)
        {
			MobBobMainRef.SetFaceHappy();

			MobBobMainRef.SayText("Let me shake that out...");

			HandleAutoCloseButton();

            MobBob.GetInstance().ShakeRightLeg(2);
		}
	}
}
