using System;
using UnityEngine;

/// <summary>
/// The link to the robot: a line-based serial connection over classic Bluetooth (BTModule) or
/// Bluetooth LE (BTLEModule), chosen by the AppSettings.BluetoothType setting.
/// </summary>
public abstract class Bluetooth
{
    private static BTModule btModule;
    private static BTLEModule btleModule;

    /// <summary>
    /// Raised for every non-empty line received from the robot.
    /// </summary>
    public event Action<string> LineReceivedEvent;

    /// <summary>
    /// The link for the current setting: "bluetooth" gives the classic one, anything else (the start
    /// menu writes "btle") the BLE one. One instance of each is kept.
    /// </summary>
    public static Bluetooth GetInstance()
    {
        if (PlayerPrefs.GetString(AppSettings.BluetoothType, "btle") == "bluetooth")
        {
            if (btModule == null)
            {
                btModule = new BTModule();
            }
            return btModule;
        }

        if (btleModule == null)
        {
            btleModule = new BTLEModule();
        }
        return btleModule;
    }

    public abstract bool IsConnected { get; }

    /// <summary>
    /// Exactly one of the callbacks is called, unless the BLE link's Disconnect is called first. The
    /// BLE link gives up after the timeout (60 s for 0); the classic link keeps its own 60 s limit.
    /// </summary>
    public abstract void Connect(Action completeCallback, Action<string> errorCallback, float timeout);

    /// <summary>
    /// Closes the link, or gives up a connection attempt: the BLE link calls neither callback, the
    /// classic link reports it as an error.
    /// </summary>
    public abstract void Disconnect();

    /// <summary>
    /// Dropped when not connected.
    /// </summary>
    public abstract void SendText(string text);

    protected void RaiseLineReceived(string line)
    {
        if (line.Length > 0 && LineReceivedEvent != null)
        {
            LineReceivedEvent(line);
        }
    }
}
