/*
 * Wraps the static BtConnector calls in a component that polls the connection every frame. Connect
 * records the callbacks and a start time and sets an in-progress flag. Update then settles that
 * attempt once: it calls the complete callback when connected, or the error callback when the
 * control value is negative or after 60 seconds. While connected, Update reads one line per frame
 * and raises TextReceivedEvent for non-empty lines.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BluetoothModule : MonoBehaviour {

    /// <summary>
    /// Seconds, compared against the Time.time elapsed since Connect; an attempt still pending
    /// after 60 seconds is reported as a timeout.
    /// </summary>
    private const float CONNECT_TIMEOUT = 60.0f;

    private string messageFromMC;
    private int controlInt;
    private string controlData = string.Empty;
    private bool connectionInProgress;
    private Action connectionCompleteCallback;
    private Action<string> connectionErrorCallback;

    private float connectionStartTime;

    public event Action<string> TextReceivedEvent;

    private void Awake() {
        connectionInProgress = false;
        connectionCompleteCallback = null;
    }

    private void Update() {

        // Both control values are refreshed every frame, even with no attempt pending, so
        // GetStatus returns the status text from the latest frame.
        controlInt = BtConnector.controlData();
        controlData = BtConnector.readControlData();

        if (BtConnector.isConnected())
        {

            // Connection is complete call the complete callback once
            if (connectionInProgress)
            {
                // Cleared after the call so it runs at most once per Connect.
                if (connectionCompleteCallback != null)
                {
                    connectionCompleteCallback();
                    connectionCompleteCallback = null;
                }
                connectionInProgress = false;
            }

            // Receive text
            if (BtConnector.available())
            {
                // Only one line is read per frame, so several queued lines take several frames;
                // empty lines are dropped without raising the event.
                messageFromMC = BtConnector.readLine();
                if (messageFromMC.Length > 0 && TextReceivedEvent != null)
                {
                    TextReceivedEvent(messageFromMC);
                }
            }
        }
        else if (connectionInProgress)
        {

            // Error has returned
            if (controlInt < 0)
            {
                // A negative control value counts as a failed attempt, and the status text read
                // this frame becomes the error message.
                if (connectionErrorCallback != null)
                {
                    connectionErrorCallback(controlData);
                    connectionErrorCallback = null;
                }
                connectionInProgress = false;
            }

            // Connection has timed out
            else if (Time.time - connectionStartTime > CONNECT_TIMEOUT)
            {
                // Example: Connect at Time.time 10 with no result; at 70.1 the elapsed 60.1
                // exceeds 60 and the timeout message is passed on.
                if (connectionErrorCallback != null)
                {
                    connectionErrorCallback("Connection timeout!");
                    connectionErrorCallback = null;
                }
                connectionInProgress = false;
            }
        }
    }

    public void ShowDeviceNames() {
        BtConnector.showDevices();
    }

    public string GetSelectedDeviceName() {
        return BtConnector.getPickedDeviceName();
    }

    public string GetStatus() {
        return controlData;
    }

    public bool isConnected() {
        return BtConnector.isConnected();
    }

    /// <summary>
    /// A call while an attempt is pending is ignored, its callbacks included; the timeout counts
    /// from the time recorded here.
    /// </summary>
    public void Connect(string deviceName, Action completeCallback = null, Action<string> errorCallback = null) {
        if (!connectionInProgress)
        {
            BtConnector.moduleName(deviceName);
            BtConnector.connect();
            connectionInProgress = true;
            connectionCompleteCallback = completeCallback;
            connectionErrorCallback = errorCallback;
            connectionStartTime = Time.time;
        }
    }

    public void Disconnect() {
        BtConnector.close();
    }

    /// <summary>
    /// Text is dropped without any error when not connected.
    /// </summary>
    public void SendText(string text) {
        if (BtConnector.isConnected()) {
            BtConnector.sendString(text);
        }
    }
}
