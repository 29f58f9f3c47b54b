using System;
using UnityEngine;

/// <summary>
/// The classic Bluetooth link. It connects, sends and receives through a BluetoothModule component
/// kept on its own GameObject across scenes, and adds the device picking the connect panel uses.
/// </summary>
public class BTModule : Bluetooth
{
    private BluetoothModule module;
    private string deviceName = string.Empty;

    private BluetoothModule GetModule()
    {
        // A destroyed object compares equal to null, so it is recreated after an engine reset.
        if (module == null)
        {
            GameObject go = new GameObject("BTModule");
            UnityEngine.Object.DontDestroyOnLoad(go);
            module = go.AddComponent<BluetoothModule>();
            module.TextReceivedEvent += RaiseLineReceived;
        }
        return module;
    }

    public override bool IsConnected
    {
        get { return GetModule().isConnected(); }
    }

    /// <summary>
    /// Connects to the name given to SetDeviceName; the timeout is unused, BluetoothModule's own 60 s
    /// limit applies.
    /// </summary>
    public override void Connect(Action completeCallback, Action<string> errorCallback, float timeout)
    {
        GetModule().Connect(deviceName, completeCallback, errorCallback);
    }

    public override void Disconnect()
    {
        GetModule().Disconnect();
    }

    public override void SendText(string text)
    {
        GetModule().SendText(text);
    }

    public bool IsDevicePicked()
    {
        return GetPickedDeviceName().Length > 0;
    }

    public string GetPickedDeviceName()
    {
        return GetModule().GetSelectedDeviceName();
    }

    /// <summary>
    /// Opens the phone's device list; the pick shows up in GetPickedDeviceName.
    /// </summary>
    public void ShowDevices()
    {
        GetModule().ShowDeviceNames();
    }

    public void SetDeviceName(string name)
    {
        deviceName = name;
    }
}
