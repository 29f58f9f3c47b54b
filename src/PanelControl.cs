/*
 * Connects UI buttons to the BluetoothModule found at Start. Every frame it copies the module's
 * status and picked device name into text fields and shows each received line. The movement
 * buttons send fixed tag strings.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelControl : MonoBehaviour {

    public Button ShowDevicesButton;
    public Text SelectedDeviceText;
    public InputField DeviceInputField;
    public Button CopyDeviceButton;
    public Button ConnectButton;
    public Button DisconnectButton;
    public Text StatusText;
    public Text ReceivedText;

    public Button ForwardButton;
    public Button BackwardButton;
    public Button LeftButton;
    public Button RightButton;

    private BluetoothModule btModuleRef;

	void Start() {
        // Requires a BluetoothModule in the scene at Start; Update and every handler use this
        // reference.
        btModuleRef = FindObjectOfType<BluetoothModule>();
        btModuleRef.TextReceivedEvent += HandleTextReceivedEvent;
	}

    private void HandleTextReceivedEvent(string obj) {
        // Only the latest line is shown; each new one replaces the previous text.
        ReceivedText.text = obj;
    }

	void Update() {
        StatusText.text = btModuleRef.GetStatus();
        SelectedDeviceText.text = btModuleRef.GetSelectedDeviceName();
	}

    public void ShowDevicesClicked() {
        btModuleRef.ShowDeviceNames();
    }

    public void CopyDeviceClicked() {
        // ConnectClicked reads the device name from the input field, so the picked name has to be
        // copied here first.
        DeviceInputField.text = SelectedDeviceText.text;
    }

    public void ConnectClicked() {
        // No callbacks are passed, so the result shows only through StatusText.
        btModuleRef.Connect(DeviceInputField.text);
    }

    public void DisconnectClicked() {
        btModuleRef.Disconnect();
    }

    public void ForwardClicked() {
        btModuleRef.SendText("<FW>");
    }

    public void BackwardClicked() {
        btModuleRef.SendText("<BW>");
    }

    public void LeftClicked() {
        btModuleRef.SendText("<LT>");
    }

    public void RightClicked() {
        btModuleRef.SendText("<RT>");
    }
}
