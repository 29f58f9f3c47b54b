// Stand-in for the phone's Bluetooth LE stack (a device), shaped like a Unity BLE plug-in in the
// central role: callbacks are delivered on the main thread, from a hidden receiver GameObject, by
// engine Time.time. Two boards are in range, both wired to the robot (SimulatedRobot): a Bluno
// that advertises its serial service DFB0 (characteristic DFB1) and an HM-10 ("HMSoft") that
// advertises no service; its FFE0 service (characteristic FFE1) is only found by connecting.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class BleCentral
{
    private class Board
    {
        public string Address;
        public string Name;
        public string Service;
        public string Characteristic;
        public bool AdvertisesService;
    }

    private const float ScanDelay = 0.2f;
    private const float ConnectDelay = 0.5f;

    private static readonly Board[] boards =
    {
        new Board { Address = "C8:A0:30:F1:00:01", Name = "Bluno", Service = "DFB0", Characteristic = "DFB1", AdvertisesService = true },
        new Board { Address = "74:DA:EA:B2:00:02", Name = "HMSoft", Service = "FFE0", Characteristic = "FFE1", AdvertisesService = false },
    };

    private static readonly List<KeyValuePair<float, Action>> due = new List<KeyValuePair<float, Action>>();
    private static int scanId;
    private static string connectingAddress;
    private static string connectedAddress;
    private static Action<string, byte[]> notificationAction;
    private static Receiver receiver;

    internal static void Reset()
    {
        due.Clear();
        scanId++;
        connectingAddress = null;
        connectedAddress = null;
        notificationAction = null;
    }

    /// <summary>
    /// Reports each board in range once as (address, name); with service UUIDs given, only boards
    /// advertising one of them. Runs until StopScan.
    /// </summary>
    public static void ScanForPeripheralsWithServices(string[] serviceUUIDs, Action<string, string> action)
    {
        int id = ++scanId;
        for (int i = 0; i < boards.Length; i++)
        {
            Board board = boards[i];
            if (serviceUUIDs == null || (board.AdvertisesService && Array.IndexOf(serviceUUIDs, board.Service) >= 0))
            {
                Schedule(ScanDelay * (i + 1), () =>
                {
                    if (id == scanId)
                    {
                        action(board.Address, board.Name);
                    }
                });
            }
        }
    }

    public static void StopScan()
    {
        scanId++;
    }

    /// <summary>
    /// Connects and discovers: characteristicAction(address, service, characteristic) for each
    /// characteristic found, then connectAction(address) once the discovery is complete.
    /// </summary>
    public static void ConnectToPeripheral(string address, Action<string> connectAction, Action<string, string, string> characteristicAction)
    {
        Board board = Array.Find(boards, b => b.Address == address);
        connectingAddress = address;
        Schedule(ConnectDelay, () =>
        {
            if (board != null && connectingAddress == address)
            {
                connectingAddress = null;
                connectedAddress = address;
                characteristicAction(address, board.Service, board.Characteristic);
                connectAction(address);
            }
        });
    }

    /// <summary>Lines the robot sends arrive as notifications: (characteristic, bytes).</summary>
    public static void SubscribeCharacteristic(string address, string service, string characteristic, Action<string, byte[]> action)
    {
        if (address == connectedAddress)
        {
            notificationAction = action;
        }
    }

    public static void WriteCharacteristic(string address, string service, string characteristic, byte[] data)
    {
        Board board = Array.Find(boards, b => b.Address == address);
        if (address == connectedAddress && board.Service == service && board.Characteristic == characteristic)
        {
            SimulatedRobot.Receive(Encoding.ASCII.GetString(data));
        }
    }

    public static void DisconnectPeripheral(string address)
    {
        if (address == connectingAddress)
        {
            connectingAddress = null;
        }
        if (address == connectedAddress)
        {
            connectedAddress = null;
            notificationAction = null;
            SimulatedRobot.LinkClosed();
        }
    }

    private static void Schedule(float delay, Action action)
    {
        if (receiver == null)
        {
            GameObject go = new GameObject("BleCentralReceiver");
            UnityEngine.Object.DontDestroyOnLoad(go);
            receiver = go.AddComponent<Receiver>();
        }
        due.Add(new KeyValuePair<float, Action>(Time.time + delay, action));
    }

    private class Receiver : MonoBehaviour
    {
        private void Update()
        {
            foreach (KeyValuePair<float, Action> entry in due.ToArray())
            {
                if (entry.Key <= Time.time && due.Remove(entry))
                {
                    entry.Value();
                }
            }

            string line;
            while (notificationAction != null && (line = SimulatedRobot.TakeAnswer()) != null)
            {
                Board board = Array.Find(boards, b => b.Address == connectedAddress);
                notificationAction(board.Characteristic, Encoding.ASCII.GetBytes(line + "\r\n"));
            }
        }
    }
}
