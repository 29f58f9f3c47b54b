using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The classic Bluetooth link. It connects, sends and receives through a BluetoothModule component
/// kept on its own GameObject across scenes, and adds the device picking the connect panel uses.
/// </summary>
public class BTModule : Bluetooth
{
    private BluetoothModule module;
    private string deviceName = string.Empty;

    // Bumped by every Connect and Disconnect, so only the current attempt's callbacks run.
    private int attempt;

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

    /// <summary>Connects to the name given to SetDeviceName; timeout 0 keeps BluetoothModule's 60 s.</summary>
    public override void Connect(Action completeCallback, Action<string> errorCallback, float timeout)
    {
        int current = ++attempt;
        GetModule().Connect(deviceName,
            () =>
            {
                if (current == attempt)
                {
                    attempt++;
                    if (completeCallback != null)
                    {
                        completeCallback();
                    }
                }
            },
            message =>
            {
                if (current == attempt)
                {
                    attempt++;
                    if (errorCallback != null)
                    {
                        errorCallback(message);
                    }
                }
            });

        if (timeout > 0f)
        {
            GetModule().StartCoroutine(ConnectTimeout(current, timeout, errorCallback));
        }
    }

    private IEnumerator ConnectTimeout(int current, float timeout, Action<string> errorCallback)
    {
        float startTime = Time.time;
        while (Time.time - startTime <= timeout)
        {
            yield return null;
        }

        if (current == attempt)
        {
            // Closing ends the module's attempt, so a later Connect isn't ignored.
            attempt++;
            GetModule().Disconnect();
            if (errorCallback != null)
            {
                errorCallback("Connection timeout!");
            }
        }
    }

    public override void Disconnect()
    {
        attempt++;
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

    /// <summary>Opens the phone's device list; the pick shows up in GetPickedDeviceName.</summary>
    public void ShowDevices()
    {
        GetModule().ShowDeviceNames();
    }

    public void SetDeviceName(string name)
    {
        deviceName = name;
    }
}
