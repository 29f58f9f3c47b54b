/*
 * Checks the connection screens from start to end. Each test starts from fresh settings through
 * App.Settings or App.Fresh, runs typed lines such as wait, click, toggle and look on a scene
 * through App.Run, and then searches the printed output and the saved PlayerPrefs. A look prints
 * the scene's controls under a `--- SCENE` header, and the lines that begin with `robot:` show the
 * commands the robot got.
 */
using UnityEngine;
using Xunit;

public class ConnectTests
{
    [Fact]
    public void BleConnectsToTheBlunoFadesToTheFaceAndPassesOnTheRobotsAnswers()
    {
        App.Settings(AppSettings.BluetoothType, "btle");
        string output = App.Run("MobBobMain", "wait 0.1", "click ConnectBluno", "wait 0.1", "look", "wait 3", "look",
            "click Forward", "click Backward", "wait 2.1", "click Left", "wait 0.1");
        Assert.Contains("BlunoStatus: Connecting to Bluno...", output);
        Assert.Contains("ConnectBluno [button, disabled]", output);
        Assert.Contains("BlunoStatus: Connected to MobBob.", output);
        // Only the part after the last look's header is kept, so the check applies to the screen
        // after the fade: ShowMenu is there and the connect panel is gone.
        string face = output.Substring(output.LastIndexOf("--- MobBobMain"));
        Assert.Contains("ShowMenu [button]", face);
        Assert.DoesNotContain("ConnectPanelBluno", face);
        Assert.Equal("bluno", PlayerPrefs.GetString(AppSettings.BTLEDevice));
        // A press while the robot is busy is ignored, one after its answer is taken.
        Assert.Contains("robot: <FW,2>", output);
        Assert.DoesNotContain("<BW", output);
        Assert.Contains("robot: <LT,2>", output);
    }

    [Fact]
    public void Hm10IsFoundOnlyByCheckingEachDevicesServices()
    {
        App.Settings(AppSettings.BluetoothType, "btle");
        // The first run turns ScanOnlyService on, and with it the HM-10 search times out. The
        // second run starts from the saved "true", toggles it once more, and only then does the
        // HM-10 connect.
        string output = App.Run("MobBobMain", "wait 0.1", "toggle ScanOnlyService", "click ConnectHM10", "wait 11", "look", "click BlunoBack", "wait 0.2", "look");
        Assert.Contains("BlunoStatus: Connection timeout! No HM-10 found.", output);
        // The exact two-line string shows that ConnectHM10 is enabled again after the timeout and
        // that the toggle is still on.
        Assert.Contains("  ConnectHM10 [button]\n  ScanOnlyService [on]", output);
        Assert.Contains("--- MobBobStartMenu", output);
        Assert.Equal("true", PlayerPrefs.GetString(AppSettings.ScanOnlyDeviceService));

        output = App.Run("MobBobMain", "wait 0.1", "toggle ScanOnlyService", "click ConnectHM10", "wait 3");
        Assert.Contains("BlunoStatus: Connected to MobBob.", output);
        Assert.Equal("hm10", PlayerPrefs.GetString(AppSettings.BTLEDevice));
    }

    [Fact]
    public void ClassicBluetoothPicksConnectsAndRemembersTheDevice()
    {
        App.Settings(AppSettings.BluetoothType, "bluetooth");
        string output = App.Run("MobBobMain", App.ConnectClassic, "look");
        Assert.Contains("DeviceName: MobBob", output);
        Assert.Contains("BluetoothStatus: Connected to MobBob.", output);
        Assert.Contains("ShowMenu [button]", output);

        // A new start of the app: the devices as they first are, the settings kept.
        MobBob.GetInstance().Disconnect();
        SimulatedRobot.Reset();
        output = App.Run("MobBobMain", "wait 0.1", "look");
        // In the second run the name is set while the scene loads, and Text prints nothing during
        // loading. So it shows up only in the look's quoted field value, not as a `DeviceName:`
        // line.
        Assert.Contains("DeviceName \"MobBob\"", output);
    }

    [Fact]
    public void ClassicBluetoothToAnotherNameShowsTheErrorAndEnablesTheControls()
    {
        App.Settings(AppSettings.BluetoothType, "bluetooth", AppSettings.BluetoothDeviceName, "R2D2");
        string output = App.Run("MobBobMain", "wait 0.1", "click Connect", "wait 2", "look");
        Assert.Contains("BluetoothStatus: Unable to connect to R2D2", output);
        // The two leading spaces, with no ", disabled" after the name, show that the controls are
        // enabled again after the failed connect.
        Assert.Contains("  SelectDevice [button]", output);
        Assert.Contains("  Connect [button]", output);
    }

    [Fact]
    public void BluetoothTestPanelConnectsToTheTypedNameAndSendsMoves()
    {
        App.Fresh();
        // CopyDevice puts the chosen name into DeviceInput, and Connect uses that typed name. The
        // `robot: <BW>` line is the sent command, and `Received: <BW>` is what the panel printed
        // back.
        string output = App.Run("BluetoothTest", "click ShowDevices", "wait 0.1", "click CopyDevice", "click Connect", "wait 1", "click Backward", "wait 1.2", "look", "click Disconnect", "wait 0.1");
        Assert.Contains("SelectedDevice: MobBob", output);
        Assert.Contains("DeviceInput [field] \"MobBob\"", output);
        Assert.Contains("Status: Connected to MobBob", output);
        Assert.Contains("robot: <BW>", output);
        Assert.Contains("Received: <BW>", output);
        Assert.Contains("Status: Disconnected", output);
    }
}
