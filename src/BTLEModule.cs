/*
 * Connect resets any earlier attempt, picks the service and characteristic for the chosen board
 * and starts a scan. Every device the scan reports is queued, and devices are checked one at a
 * time. For each one the module connects, HandleCharacteristic notes whether the wanted
 * characteristic was reported, and HandleDiscoveryComplete either subscribes and finishes or drops
 * the device and moves on. A hidden Ticker component calls CheckTimeout every frame and ends the
 * attempt with an error once the timeout has passed. Notifications are decoded as ASCII and cut
 * into lines for RaiseLineReceived.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// The Bluetooth LE link to a Bluno or HM-10 board (AppSettings.BTLEDevice). It scans either only
/// for boards advertising the board's serial service (AppSettings.ScanOnlyDeviceService), or for all
/// devices, connecting to each in turn to look for the service. Received data is split into lines.
/// </summary>
public class BTLEModule : Bluetooth
{
    /// <summary>
    /// Used when Connect gets a zero or negative timeout.
    /// </summary>
    private const float DEFAULT_TIMEOUT = 60.0f;

    private const string BLUNO_SERVICE = "DFB0";
    private const string BLUNO_CHARACTERISTIC = "DFB1";
    private const string HM10_SERVICE = "FFE0";
    private const string HM10_CHARACTERISTIC = "FFE1";

    private string boardName;
    private string serviceUUID;
    private string characteristicUUID;

    private bool connecting;
    private bool connected;
    private float connectStartTime;
    private float connectTimeout;
    private Action connectCompleteCallback;
    private Action<string> connectErrorCallback;

    // Devices found by the scan, waiting to be checked for the service
    private readonly Queue<string> candidates = new Queue<string>();

    // The device being checked, or the connected one
    private string address;
    /// <summary>
    /// Reset for each candidate, and set by HandleCharacteristic before discovery for that
    /// candidate completes.
    /// </summary>
    private bool serviceFound;

    /// <summary>
    /// Holds a partial line between notifications.
    /// </summary>
    private string receivedText = string.Empty;
    private Ticker ticker;

    public override bool IsConnected
    {
        get { return connected; }
    }

    public override void Connect(Action completeCallback, Action<string> errorCallback, float timeout)
    {
        // Clearing first means a second Connect drops the current link or attempt without calling
        // either of the old callbacks.
        Disconnect();

        if (PlayerPrefs.GetString(AppSettings.BTLEDevice, "bluno") == "hm10")
        {
            boardName = "HM-10";
            serviceUUID = HM10_SERVICE;
            characteristicUUID = HM10_CHARACTERISTIC;
        }
        else
        {
            boardName = "Bluno";
            serviceUUID = BLUNO_SERVICE;
            characteristicUUID = BLUNO_CHARACTERISTIC;
        }

        connecting = true;
        connectStartTime = Time.time;
        // MobBob passes 10 by default, giving a 10 s limit; 0 gives 60 s.
        connectTimeout = timeout > 0f ? timeout : DEFAULT_TIMEOUT;
        connectCompleteCallback = completeCallback;
        connectErrorCallback = errorCallback;

        // The ticker checks the timeout every frame.
        if (ticker == null)
        {
            GameObject go = new GameObject("BTLEModule");
            UnityEngine.Object.DontDestroyOnLoad(go);
            ticker = go.AddComponent<Ticker>();
        }
        // The ticker is made once and survives scene loads, but Owner is set on every Connect.
        ticker.Owner = this;

        string[] services = null;
        // Otherwise services stays null, which is the all-devices scan.
        if (PlayerPrefs.GetString(AppSettings.ScanOnlyDeviceService, "false") == "true")
        {
            services = new string[] { serviceUUID };
        }
        BleCentral.ScanForPeripheralsWithServices(services, HandlePeripheralFound);
    }

    private void HandlePeripheralFound(string foundAddress, string name)
    {
        if (connecting)
        {
            candidates.Enqueue(foundAddress);
            // A null address means no device is being checked, so this one starts at once;
            // otherwise it waits its turn in the queue.
            if (address == null)
            {
                CheckNextCandidate();
            }
        }
    }

    private void CheckNextCandidate()
    {
        if (candidates.Count > 0)
        {
            address = candidates.Dequeue();
            serviceFound = false;
            BleCentral.ConnectToPeripheral(address, HandleDiscoveryComplete, HandleCharacteristic);
        }
    }

    private void HandleCharacteristic(string deviceAddress, string service, string characteristic)
    {
        // Matching the address ignores reports still arriving from a device that was already
        // dropped.
        if (deviceAddress == address && service == serviceUUID && characteristic == characteristicUUID)
        {
            serviceFound = true;
        }
    }

    private void HandleDiscoveryComplete(string deviceAddress)
    {
        // Completions that arrive after a timeout or a Disconnect, or that belong to a dropped
        // device, are ignored.
        if (!connecting || deviceAddress != address)
        {
            return;
        }

        if (serviceFound)
        {
            BleCentral.StopScan();
            BleCentral.SubscribeCharacteristic(address, serviceUUID, characteristicUUID, HandleNotification);
            connecting = false;
            connected = true;
            candidates.Clear();
            // The callback is taken and cleared before it runs, so a callback that starts a new
            // Connect keeps the fields that Connect sets.
            Action complete = connectCompleteCallback;
            connectCompleteCallback = null;
            connectErrorCallback = null;
            if (complete != null)
            {
                complete();
            }
        }
        else
        {
            // Not the board we want
            BleCentral.DisconnectPeripheral(address);
            // Cleared before the next check so that, if the queue is empty, the next device the
            // scan finds starts a check at once.
            address = null;
            CheckNextCandidate();
        }
    }

    private void HandleNotification(string characteristic, byte[] data)
    {
        // Chunks "ab\r" then "\ncd", for example, raise the line "ab" and keep "cd" until a later
        // newline arrives.
        receivedText += Encoding.ASCII.GetString(data);
        int end = receivedText.IndexOf('\n');
        while (end >= 0)
        {
            string line = receivedText.Substring(0, end).TrimEnd('\r');
            receivedText = receivedText.Substring(end + 1);
            RaiseLineReceived(line);
            end = receivedText.IndexOf('\n');
        }
    }

    private void CheckTimeout()
    {
        if (connecting && Time.time - connectStartTime > connectTimeout)
        {
            // Taken before Disconnect, which clears it.
            Action<string> error = connectErrorCallback;
            Disconnect();
            if (error != null)
            {
                error("Connection timeout! No " + boardName + " found.");
            }
        }
    }

    /// <summary>
    /// Closes the link, or stops an attempt without calling its callbacks.
    /// </summary>
    public override void Disconnect()
    {
        if (connecting)
        {
            BleCentral.StopScan();
        }
        if (address != null)
        {
            BleCentral.DisconnectPeripheral(address);
        }
        connecting = false;
        connected = false;
        address = null;
        candidates.Clear();
        // A partial line from the old link is dropped.
        receivedText = string.Empty;
        connectCompleteCallback = null;
        connectErrorCallback = null;
    }

    public override void SendText(string text)
    {
        if (connected)
        {
            BleCentral.WriteCharacteristic(address, serviceUUID, characteristicUUID, Encoding.ASCII.GetBytes(text));
        }
    }

    private class Ticker : MonoBehaviour
    {
        public BTLEModule Owner;

        private void Update()
        {
            Owner.CheckTimeout();
        }
    }
}
