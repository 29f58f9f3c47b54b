/*
 * A start screen that loads the saved camera-flip and response-wait settings into toggles. A
 * connect choice writes the connection type, skip flag and both toggle states to PlayerPrefs as
 * "true"/"false" or type strings. It then fades in a cover image frame by frame in Update and
 * loads NextScene when the fade reaches full alpha.
 */
using UnityEngine;
using UnityEngine.UI;

public class MobBobStartMenu : MonoBehaviour
{

    public enum ConnectType
    {
        BTLE,
        Bluetooth,
        Skip
    }

    public Button BTLEConnectButton;
    public Button BluetoothConnectButton;
    public Button SkipConnectButton;
    public Toggle CameraFlipToggle;
    public Toggle WaitForResponsesToggle;
    public Image FadeOutImage;

    /// <summary>
    /// The scene name loaded once the fade finishes; the name comes from the inspector.
    /// </summary>
    public string NextScene;

    private bool fadingOut = false;
    private float fadeOutAlpha = 0.0f;
    /// <summary>
    /// Alpha grows by deltaTime times this rate, so 1.0 takes about one second and 2.0 about half a
    /// second.
    /// </summary>
    public float fadeOutRate = 1.0f;


    // Use this for initialization
    void Start()
    {
        // Keeps the screen from dimming or sleeping while the app runs.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // Get the setting for enabling camera flip
        string cameraFlip = PlayerPrefs.GetString(AppSettings.FlipCameraSetting , "false");

        // Only the exact string "true" turns the toggle on; a missing key gives "false".
        if (cameraFlip == "true")
        {
            CameraFlipToggle.isOn = true;
        }
        else
        {
            CameraFlipToggle.isOn = false;
        }

        // Get the setting for waiting for responses from MobBob
        string waitForMobBobResponses = PlayerPrefs.GetString(AppSettings.WaitForMobBobResponseCodes, "true");

        if (waitForMobBobResponses == "true")
        {
            WaitForResponsesToggle.isOn = true;
        }
        else
        {
            WaitForResponsesToggle.isOn = false;
        }

    }

    // Update is called once per frame
    void Update()
    {
        if (fadingOut == true)
        {
            // At 60 frames per second with a rate of 1.0, each frame adds about 0.0167, so the
            // load happens after about 60 frames.
            fadeOutAlpha += Time.deltaTime * fadeOutRate;

            if (fadeOutAlpha >= 1.0)
            {
                // Cleared first so that later frames do not request the scene load again.
                fadingOut = false;
                FadeOutComplete();
            }
            else
            {
                // Change the alpha to increase the fade
                Color newColor = new Color(FadeOutImage.color.r, FadeOutImage.color.g, FadeOutImage.color.b, fadeOutAlpha);
                // Only alpha values below 1 are written; on the frame that reaches 1, the scene
                // load runs instead.
                FadeOutImage.color = newColor;                
            }
        }
    }

    public void BTLEConnectClicked()
    {
        ConnectButtonClicked(ConnectType.BTLE);
    }

    public void BluetoothConnectClicked()
    {
        ConnectButtonClicked(ConnectType.Bluetooth);
    }

    public void SkipConnectClicked()
    {
        ConnectButtonClicked(ConnectType.Skip);
    }

    public void ConnectButtonClicked(ConnectType type)
    {
        if (type == ConnectType.Bluetooth)
        {
            PlayerPrefs.SetString(AppSettings.BluetoothType, "bluetooth");
            PlayerPrefs.SetString(AppSettings.SkipConnectSetting, "false");
        }
        else if (type == ConnectType.BTLE)
        {
            PlayerPrefs.SetString(AppSettings.BluetoothType, "btle");
            PlayerPrefs.SetString(AppSettings.SkipConnectSetting, "false");
        }
        else // type == ConnectType.Skip
        {
            // Skip still records "btle" as the type and sets the skip flag to "true".
            PlayerPrefs.SetString(AppSettings.BluetoothType, "btle");
            PlayerPrefs.SetString(AppSettings.SkipConnectSetting, "true");
        }

        // save camera flip setting
        if (CameraFlipToggle.isOn == true)
        {
            PlayerPrefs.SetString(AppSettings.FlipCameraSetting, "true");
        }
        else
        {
            PlayerPrefs.SetString(AppSettings.FlipCameraSetting, "false");
        }

        // save waiting for responses from MobBob
        if (WaitForResponsesToggle.isOn == true)
        {
            PlayerPrefs.SetString(AppSettings.WaitForMobBobResponseCodes, "true");
        }
        else
        {
            PlayerPrefs.SetString(AppSettings.WaitForMobBobResponseCodes, "false");
        }

        // Writes the settings to disk before the scene changes, so the next scene reads the new
        // values.
        PlayerPrefs.Save();

        // Fade the screen out, then do the work
        StartFadeOut();
    }

    private void StartFadeOut()
    {
        fadingOut = true;
        // Restarts the fade from transparent, even if a fade is already running.
        fadeOutAlpha = 0.0f;

        FadeOutImage.gameObject.SetActive(true);
    }

    private void FadeOutComplete()
    {
        Application.LoadLevel(NextScene);
    }

}
