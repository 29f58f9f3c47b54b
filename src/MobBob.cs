/*
 * MobBob is a lazily created singleton over whichever Bluetooth link its Connect picked. Each move
 * method sends one framed command through SendCommand and sets CommandInProgress.
 * HandleLineReceived, subscribed to the link, clears that flag on any line received, whatever its
 * content. Commands sent while not connected are dropped, and the flag is left as it was.
 */
using System;

/// <summary>
/// Responses and actions MobBob can be asked for; VoiceInteractionPage maps them onto MobBob moves.
/// </summary>
public enum MobBobResponseType
{
    /// <summary>
    /// No member has an explicit value, so they run from 0 for Forward to 15 for OK in this order,
    /// and inserting or reordering members changes those values.
    /// </summary>
    Forward,
    Backward,
    Left,
    Right,
    Shake,
    Bounce,
    Wobble,
    WobbleLeft,
    WobbleRight,
    ShakeLegs,
    ShakeLegLeft,
    ShakeLegRight,
    TapFeet,
    TapFootLeft,
    TapFootRight,
    OK
}

/// <summary>
/// The robot, shared by every scene. Each move is sent as one command "<CODE,COUNT>" over the link
/// the robot was connected with; the robot answers "<CODE>" when it is done.
/// </summary>
public class MobBob
{
    /// <summary>
    /// Two-letter codes placed into the command text; FORWARD with a count of 3 is sent as
    /// "&lt;FW,3&gt;".
    /// </summary>
    private const string FORWARD = "FW";
    private const string BACKWARD = "BW";
    private const string LEFT = "LT";
    private const string RIGHT = "RT";
    private const string STOP = "ST";
    private const string SHAKE = "SH";
    private const string BOUNCE = "BN";
    private const string WOBBLE = "WB";
    private const string WOBBLE_LEFT = "WL";
    private const string WOBBLE_RIGHT = "WR";
    private const string TAP_FEET = "TF";
    private const string TAP_FOOT_LEFT = "TL";
    private const string TAP_FOOT_RIGHT = "TR";
    private const string SHAKE_LEGS = "LS";
    private const string SHAKE_LEFT_LEG = "LL";
    private const string SHAKE_RIGHT_LEG = "RL";

    private static MobBob instance;

    /// <summary>
    /// Null until the first Connect, which keeps IsConnected false and makes every command a no-op.
    /// </summary>
    private Bluetooth link;
    private bool commandInProgress;

    public static MobBob GetInstance()
    {
        if (instance == null)
        {
            instance = new MobBob();
        }
        return instance;
    }

    public bool IsConnected
    {
        get { return link != null && link.IsConnected; }
    }

    /// <summary>
    /// True from a command sent until the robot's next answer line.
    /// </summary>
    public bool CommandInProgress
    {
        get { return commandInProgress; }
    }

    /// <summary>
    /// Connects over the link chosen by AppSettings.BluetoothType. Timeout in seconds; 0 leaves
    /// only the link's own limit.
    /// </summary>
    public void Connect(Action completeCallback, Action<string> errorCallback, float timeout = 10.0f)
    {
        if (link != null)
        {
            // Unsubscribing first matters because GetInstance returns a cached link: without it, a
            // second Connect on the same link would subscribe the handler twice, and a change of
            // BluetoothType would leave the old link still calling in.
            link.LineReceivedEvent -= HandleLineReceived;
        }
        link = Bluetooth.GetInstance();
        link.LineReceivedEvent += HandleLineReceived;

        // Cleared so that a command left unanswered before reconnecting does not leave the flag
        // stuck set.
        commandInProgress = false;
        link.Connect(completeCallback, errorCallback, timeout);
    }

    public void Disconnect(Action completeCallback = null)
    {
        if (link != null)
        {
            link.Disconnect();
        }
        commandInProgress = false;

        // Called synchronously, right after the link's Disconnect returns, and even when no link
        // was ever made.
        if (completeCallback != null)
        {
            completeCallback();
        }
    }

    private void HandleLineReceived(string line)
    {
        // Any line counts as the answer; its code is not compared with the command that was sent.
        commandInProgress = false;
    }

    private void SendCommand(string code, int count)
    {
        if (IsConnected)
        {
            // The count goes out in decimal; Stop below sends no count, just "<ST>".
            link.SendText("<" + code + "," + count + ">");
            commandInProgress = true;
        }
    }

    public void Stop()
    {
        if (IsConnected)
        {
            link.SendText("<" + STOP + ">");
            // Stop also marks a command in progress, and the robot's next line clears it like any
            // other.
            commandInProgress = true;
        }
    }

    public void Forward(int count)
    {
        SendCommand(FORWARD, count);
    }

    public void Backward(int count)
    {
        SendCommand(BACKWARD, count);
    }

    public void Left(int count)
    {
        SendCommand(LEFT, count);
    }

    public void Right(int count)
    {
        SendCommand(RIGHT, count);
    }

    public void Shake(int count)
    {
        SendCommand(SHAKE, count);
    }

    public void Bounce(int count)
    {
        SendCommand(BOUNCE, count);
    }

    public void Wobble(int count)
    {
        SendCommand(WOBBLE, count);
    }

    public void WobbleLeft(int count)
    {
        SendCommand(WOBBLE_LEFT, count);
    }

    public void WobbleRight(int count)
    {
        SendCommand(WOBBLE_RIGHT, count);
    }

    public void TapFeet(int count)
    {
        SendCommand(TAP_FEET, count);
    }

    public void TapFootLeft(int count)
    {
        SendCommand(TAP_FOOT_LEFT, count);
    }

    public void TapFootRight(int count)
    {
        SendCommand(TAP_FOOT_RIGHT, count);
    }

    public void ShakeLegs(int count)
    {
        SendCommand(SHAKE_LEGS, count);
    }

    public void ShakeLeftLeg(int count)
    {
        SendCommand(SHAKE_LEFT_LEG, count);
    }

    public void ShakeRightLeg(int count)
    {
        SendCommand(SHAKE_RIGHT_LEG, count);
    }
}
