using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Connect panel bluno.
/// This MonoBehaviour class allows the MobBob app to connect to a MobBob robot.
/// It connects to either a Bluno or an HM-10 based robot. The interface gives you the
/// ability to connect to either type, as well as the ability to toggle the service
/// scanning for BLE devices. BLE device connections, by default, are much slower when
/// scanning over all BLE devices found compared to when you are only scanning for the
/// device service (ID) of the robot you are connecting to. Explicitly scanning just for
/// the device service is risky though because some BLE devices don't advertise the device
/// service. Note you must set one of these two settings before connecting to the MobBob robot. 
/// By default the robot will be assumed to be a Bluno, and the app will scan for both devices.
/// If you want to scan for an HM-10, and if that HM-10 advertises the device service, you
/// should also select the service scanning option before connecting. This can be a speed
/// boost when connecting. If you are trying to connect to an HM-10 and it is not advertising
/// the device service, then you should NOT check the service scanning option or you would
/// be unable to connect.
/// </summary>
public class ConnectPanelBluno : MonoBehaviour {

	public enum BTLEDeviceType {
		Bluno,
		HM10
	};

	public Text MobBobStatusText;
	public Button ConnectBlunoButton;
	public Button ConnectHM10Button;
	public Toggle ScanDirectlyForDeviceServiceToggle;
	public MobBobMain MobBobMainRef;
	public FadeOutWipe FadeOutWipeRef;

	/// <summary>
	/// Buttons and toggle start enabled only when no robot is connected, so a second connection
	/// can't be started from this panel while one is live.
	/// </summary>
	private void Start() {
		if (!MobBob.GetInstance().IsConnected) {
			ConnectBlunoButton.interactable = true;
			ConnectHM10Button.interactable = true;
			ScanDirectlyForDeviceServiceToggle.interactable = true;
		} else {
			ConnectBlunoButton.interactable = false;
			ConnectHM10Button.interactable = false;
			ScanDirectlyForDeviceServiceToggle.interactable = false;
		}
		MobBobStatusText.text = string.Empty;

		// The setting is stored as the string "true" or "false"; any other stored value, or none,
		// leaves the toggle off.
		string scanService = PlayerPrefs.GetString(AppSettings.ScanOnlyDeviceService, "false");
		if (scanService == "true") {
			ScanDirectlyForDeviceServiceToggle.isOn = true;
		} else {
			ScanDirectlyForDeviceServiceToggle.isOn = false;
		}
	}

	public void ConnectBlunoClicked() {
		ConnectButtonClicked(BTLEDeviceType.Bluno);

	}

	public void ConnectHM10Clicked() {
		ConnectButtonClicked(BTLEDeviceType.HM10);
	}

	// Reset statuses (as we will only see results of one connection attempt at a time)
	// And pass back set completion handler and error handler which will inform us when
	// connection has completed.
	public void ConnectButtonClicked(BTLEDeviceType deviceType = BTLEDeviceType.Bluno) {
		// Device type and scan choice are saved before connecting, even when already connected, so
		// the next attempt reuses them.
		if (deviceType == BTLEDeviceType.HM10) {
			PlayerPrefs.SetString(AppSettings.BTLEDevice, "hm10");
		} else {
			PlayerPrefs.SetString(AppSettings.BTLEDevice, "bluno");
		}
		if (ScanDirectlyForDeviceServiceToggle.isOn) {
			PlayerPrefs.SetString(AppSettings.ScanOnlyDeviceService, "true");
		} else {
			PlayerPrefs.SetString(AppSettings.ScanOnlyDeviceService, "false");
		}

		// Save flushes to disk now instead of waiting for a clean quit, so the choice survives a
		// crash during connecting.
		PlayerPrefs.Save();

		// Connecting again while already connected is skipped; only the settings are updated.
		if (!MobBob.GetInstance().IsConnected) {
			StartConnection(deviceType);
		}
	}

	private void StartConnection(BTLEDeviceType deviceType) {
		// Update our UI first so user can't click button again.
		ConnectBlunoButton.interactable = false;
		ConnectHM10Button.interactable = false;
		ScanDirectlyForDeviceServiceToggle.interactable = false;

		// The last branch is never reached with the two current enum values, but gives a generic
		// message if a type is added.
		if (deviceType == BTLEDeviceType.Bluno) {
			MobBobStatusText.text = "Connecting to Bluno...";
		} else if (deviceType == BTLEDeviceType.HM10) {
			MobBobStatusText.text = "Connecting to HM-10...";
		} else {
			MobBobStatusText.text = "Connecting to BTLE device...";
		}

		// One of these handlers runs per attempt; the error handler re-enables the controls so the
		// user can retry.
		MobBob.GetInstance().Connect(HandleConnectComplete, HandleConnectError);
	}

	private void HandleConnectComplete() {
		// Keep this disabled until user disconnects, with an explicit Disconnect button after they are
		// already connected. If they use device browser to connect to a device, MobBob code can get out
		// of sync with what it things is connected.
		ConnectBlunoButton.interactable = false;
		ConnectHM10Button.interactable = false;
		ScanDirectlyForDeviceServiceToggle.interactable = false;

		MobBobStatusText.text = "Connected to MobBob.";

		// The face is shown only after the screen has fully faded out, and then the fade-in
		// reveals it.
		FadeOutWipeRef.StartFadeOut(FadeOutCompleted);
	}

	private void FadeOutCompleted() {
		MobBobMainRef.ShowMobBobFace();
		FadeOutWipeRef.StartFadeIn();
	}

	/// <summary>
	/// The message from the connection layer is shown as given, replacing the "Connecting..." text.
	/// </summary>
	private void HandleConnectError(string message) {
		ConnectBlunoButton.interactable = true;
		ConnectHM10Button.interactable = true;
		ScanDirectlyForDeviceServiceToggle.interactable = true;

		MobBobStatusText.text = message;
	}

	// We never call this... placeholder for possible future disconnect button.
	private void HandleDisconnectComplete() {
		ConnectBlunoButton.interactable = true;
		ConnectHM10Button.interactable = true;
		ScanDirectlyForDeviceServiceToggle.interactable = true;

		MobBobStatusText.text = "Disconnected from MobBob.";
	}

	public void BackButtonClicked() {
		// Stop comes before Disconnect so the robot is told to halt while the link is still open.
		MobBob.GetInstance().Stop();
		MobBob.GetInstance().Disconnect();
		Application.LoadLevel("MobBobStartMenu");
	}
}
