/*
 * Runs the start menu and the exit path through the scripted runner and reads its text output,
 * where "--- " begins a scene snapshot, "says: " a spoken line and "robot: " a command sent to the
 * robot. The tests check the saved preferences afterwards, including the skip-connect flag written
 * by each choice.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartMenuSavesTheChoiceFadesAndLoadsTheMainScene()
    {
        App.Fresh();
        string output = App.Run("MobBobStartMenu", "toggle CameraFlip", "toggle WaitForResponses", "click Bluetooth", "wait 0.5", "look", "wait 1", "look");
        // The text before the first "--- " lands in looks[0], so looks[1] and looks[2] are the two
        // snapshots.
        string[] looks = output.Split("--- ");
        Assert.StartsWith("MobBobStartMenu", looks[1]);
        // Half a second after the click, the snapshot shows the fade-out with its alpha still
        // starting at 0.5.
        Assert.Contains("  FadeOut RGBA(0.000, 0.000, 0.000, 0.5", looks[1]);
        Assert.StartsWith("MobBobMain", looks[2]);
        Assert.Contains("ConnectPanelBluetooth", looks[2]);

        string saved = File.ReadAllText(Path.Combine(Application.persistentDataPath, "playerprefs.json"));
        Assert.Contains("bluetooth", saved);
        // The second run makes no fresh start, so it sees the toggle states saved by the first
        // run.
        output = App.Run("MobBobStartMenu", "look");
        Assert.Contains("CameraFlip [on]", output);
        Assert.Contains("WaitForResponses [off]", output);
        // Choosing a connection type stores the skip flag as "false".
        Assert.Equal("false", PlayerPrefs.GetString(AppSettings.SkipConnectSetting));
    }

    [Fact]
    public void SkipShowsTheFaceAtOnceWithNoRobotLink()
    {
        App.Fresh();
        // Skip leads to the face with no connect panel, and Forward then speaks but sends nothing
        // to the robot.
        string output = App.Run("MobBobStartMenu", "click Skip", "wait 1.2", "look", "click Forward", "wait 0.1");
        Assert.Contains("Face\n  ShowMenu [button]", output);
        Assert.DoesNotContain("ConnectPanel", output);
        Assert.Contains("says: ", output);
        Assert.DoesNotContain("robot: ", output);
        Assert.Equal("true", PlayerPrefs.GetString(AppSettings.SkipConnectSetting));
    }

    [Fact]
    public void ExitStopsDisconnectsAndReturnsToTheStartMenu()
    {
        App.Settings(AppSettings.BluetoothType, "bluetooth");
        // The connect script runs first, so Exit has a live link to stop and close.
        string output = App.Run("MobBobMain", App.ConnectClassic, "click Exit", "wait 0.2", "look");
        // Exit sends the stop command before the link is closed.
        Assert.Contains("robot: <ST>", output);
        Assert.Contains("--- MobBobStartMenu", output);
        Assert.False(MobBob.GetInstance().IsConnected);
    }
}
