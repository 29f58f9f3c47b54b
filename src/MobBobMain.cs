using UnityEngine;

/// <summary>
/// The main scene's controller. At start it shows the connect panel chosen on the start menu, or
/// the face at once when connecting was skipped; pages speak, set the face and show the menu
/// through it.
/// </summary>
public class MobBobMain : MonoBehaviour {

	public Animator MobBobFace;
	public MenuControl MenuControlRef;
	public ConnectPanelBluno ConnectPanelBlunoRef;
	public ConnectPanelBluetooth ConnectPanelBluetoothRef;

	void Start() {
		if (PlayerPrefs.GetString(AppSettings.SkipConnectSetting, "false") == "true") {
			ShowMobBobFace();
		} else if (PlayerPrefs.GetString(AppSettings.BluetoothType, "btle") == "bluetooth") {
			ConnectPanelBluetoothRef.gameObject.SetActive(true);
		} else {
			ConnectPanelBlunoRef.gameObject.SetActive(true);
		}
	}

	public void SayText(string text) {
		SpeechControl.GetInstance().SayText(text);
	}

	public void SetFaceHappy() {
		MobBobFace.SetTrigger("Happy");
	}

	public void ShowMenu(bool show) {
		MenuControlRef.ShowMenu(show);
	}

	public void ShowMobBobFace() {
		ConnectPanelBlunoRef.gameObject.SetActive(false);
		ConnectPanelBluetoothRef.gameObject.SetActive(false);
		MobBobFace.gameObject.SetActive(true);
		MenuControlRef.gameObject.SetActive(true);
	}
}
