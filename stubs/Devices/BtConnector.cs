// Stand-in for the phone's classic Bluetooth as the Android Bluetooth plug-in's BtConnector class
// exposes it (a device). One module is paired and in range: "MobBob", the robot's serial module
// (SimulatedRobot). showDevices stands for the user picking it in the device list. A connection
// takes 0.5 s of engine Time.time; connecting to any other name then fails with a negative
// controlData and the message "Unable to connect to NAME".
using UnityEngine;

public static class BtConnector
{
    private const string PairedModule = "MobBob";
    private const float ConnectDelay = 0.5f;

    private static string module = string.Empty;
    private static string pickedName = string.Empty;
    private static bool connecting;
    private static bool connected;
    private static float connectStartTime;
    private static int control;
    private static string controlMessage = string.Empty;

    internal static void Reset()
    {
        module = string.Empty;
        pickedName = string.Empty;
        connecting = false;
        connected = false;
        control = 0;
        controlMessage = string.Empty;
    }

    /// <summary>Status code: 0 idle or connecting, 1 connected, negative after a failed attempt.</summary>
    public static int controlData()
    {
        Advance();
        return control;
    }

    /// <summary>Status message matching controlData.</summary>
    public static string readControlData()
    {
        Advance();
        return controlMessage;
    }

    public static bool isConnected()
    {
        Advance();
        return connected;
    }

    public static bool available()
    {
        return isConnected() && SimulatedRobot.HasAnswer();
    }

    public static string readLine()
    {
        string line = isConnected() ? SimulatedRobot.TakeAnswer() : null;
        return line != null ? line : string.Empty;
    }

    public static void showDevices()
    {
        pickedName = PairedModule;
    }

    public static string getPickedDeviceName()
    {
        return pickedName;
    }

    public static void moduleName(string name)
    {
        module = name;
    }

    public static void connect()
    {
        connecting = true;
        connected = false;
        connectStartTime = Time.time;
        control = 0;
        controlMessage = "Connecting to " + module + "...";
    }

    /// <summary>Closing during an attempt ends it with a negative status.</summary>
    public static void close()
    {
        if (connecting)
        {
            control = -2;
            controlMessage = "Connection to " + module + " cancelled";
        }
        else if (connected)
        {
            control = 0;
            controlMessage = "Disconnected";
            SimulatedRobot.LinkClosed();
        }
        connecting = false;
        connected = false;
    }

    public static void sendString(string text)
    {
        if (isConnected())
        {
            SimulatedRobot.Receive(text);
        }
    }

    private static void Advance()
    {
        if (connecting && Time.time - connectStartTime >= ConnectDelay)
        {
            connecting = false;
            if (module == PairedModule)
            {
                connected = true;
                control = 1;
                controlMessage = "Connected to " + module;
            }
            else
            {
                control = -1;
                controlMessage = "Unable to connect to " + module;
            }
        }
    }
}
