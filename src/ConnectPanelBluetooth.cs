using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Classic Bluetooth connect panel: pick a device, save its name, connect, then fade into the robot
/// face.
/// </summary>
public class ConnectPanelBluetooth : MonoBehaviour
{
	
	// UI Element reference
	public Button SelectDeviceButton;
	public Text DeviceNameText;
    public Text MobBobStatusText;
	public Button ConnectButton;
	public Text ConnectButtonText;

	public MobBobMain MobBobMainRef;
	public FadeOutWipe FadeOutWipeRef;

	// Get our BTModule instance
	BTModule GetBTModule()
	{
		Bluetooth bt = Bluetooth.GetInstance();
		return bt as BTModule;
	}

    // Use this for initialization
    void Start ()
	{
		// We should be disconnect when we arrive at this scene
		ConnectButton.interactable = true;
		SelectDeviceButton.interactable = true;

		string last_device_name = PlayerPrefs.GetString(AppSettings.BluetoothDeviceName, "");

		if (last_device_name.Length > 0) 
		{
			DeviceNameText.text = last_device_name;
		}
		else 
		{
			DeviceNameText.text = "";
		}

		MobBobStatusText.text = "";
	}

    // Update is called once per frame
    void Update ()
	{
		// If our device was picked, display it
		if (GetBTModule().IsDevicePicked()) 
		{
			string actual_device_name = GetBTModule().GetPickedDeviceName();

			// A picked device with an empty name does not overwrite the name already shown.
			if (actual_device_name.Length > 0) 
			{
				DeviceNameText.text = actual_device_name;
			}
		}

	}

	public void SelectDeviceClicked()
	{
		GetBTModule().ShowDevices();
	}
	
	public void ConnectButtonClicked()
	{
		BTModule bluetooth_module = GetBTModule();

		string mobbob_device_name = DeviceNameText.text;

		// With no name yet, Connect opens the device picker instead of connecting.
		if (mobbob_device_name.Length == 0)
		{
			bluetooth_module.ShowDevices();
		}
		else
		{
			bluetooth_module.SetDeviceName(mobbob_device_name);

			// Save the selected device name
			PlayerPrefs.SetString(AppSettings.BluetoothDeviceName, mobbob_device_name);
			PlayerPrefs.Save();

			// The name is saved even when already connected, but a new connection starts only if
			// none is open.
			if (false == MobBob.GetInstance().IsConnected)
			{
				StartConnection();
			}
		}
	}

	private void StartConnection()
	{
		// switch the UI into a mode that buys us some time
		ConnectButton.interactable = false;
		SelectDeviceButton.interactable = false;
		
		MobBobStatusText.text = "Connecting to Bluetooth Module...";
		
		// start connecting
		MobBob.GetInstance().Connect(HandleConnectComplete, HandleConnectError, 0f);
	}
	
	private void StartDisconnection()
	{
		// switch the UI into a mode that buys us some time
		ConnectButton.interactable = false;
		SelectDeviceButton.interactable = false;
		
		MobBobStatusText.text = "Disconnecting...";
		
		// start the disconnect
		if (MobBob.GetInstance().IsConnected)
		{
			MobBob.GetInstance().Disconnect(HandleDisconnectComplete);
		}
		else 
		{
			// Runs the completion handler directly when not connected, so the UI is reset the same
			// way in both cases.
			HandleDisconnectComplete();
		}
	}


	//
	// Called by the BTModule once the connection between the Android device and the MobBob
	// Bluetooth module has completed.
	//
	void HandleConnectComplete()
	{
		ConnectButton.interactable = false;
		SelectDeviceButton.interactable = false;
		
		MobBobStatusText.text = "Connected to MobBob.";
		
		FadeOutWipeRef.StartFadeOut(FadeOutCompleted);
		
	}
	
	void FadeOutCompleted()
	{
		MobBobMainRef.ShowMobBobFace();
		
		FadeOutWipeRef.StartFadeIn(null);
		
	}
	
	void HandleConnectError(string message)
	{
		ConnectButton.interactable = true;
		SelectDeviceButton.interactable = true;
		
		MobBobStatusText.text = message;
	}

	
	//
	// Called by the BTModule once the Bluetooth disconnect has completed.
	//
	void HandleDisconnectComplete()
	{
		ConnectButton.interactable = true;
		SelectDeviceButton.interactable = true;
		
		MobBobStatusText.text = "Disconnected from MobBob.";
	}

	
	public void BackButtonClicked()
    {

		// make sure we're stopped
		MobBob.GetInstance().Stop();

		// disconnect, as we don't want the background thread to continue
		MobBob.GetInstance().Disconnect(null);

		// switch to the start menu scene
		Application.LoadLevel("MobBobStartMenu");

    }
}
