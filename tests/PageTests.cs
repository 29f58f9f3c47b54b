/*
 * Checks the pages of the main scene's menu. Each test sets fresh settings, runs typed lines
 * through App.Run and reads the printed output. The output is often split at each look's `---
 * MobBobMain` header, so looks[1] is the first look and looks[2] the second.
 */
using Xunit;

public class PageTests
{
    [Fact]
    public void MenuWrapsBothWaysAndShowsAndHides()
    {
        App.Settings(AppSettings.SkipConnectSetting, "true");
        string output = App.Run("MobBobMain", "wait 0.2", "click PrevPage", "look", "click NextPage", "look", "click HideMenu", "click ShowMenu");
        string[] looks = output.Split("--- MobBobMain");
        // PrevPage on the first page wraps round to the last page, the speech test page. NextPage
        // then wraps back to the walking page.
        Assert.Contains("SpeechRecogTestPage", looks[1]);
        Assert.DoesNotContain("WalkingPage", looks[1]);
        Assert.Contains("WalkingPage", looks[2]);
        Assert.Contains("Menu: trigger Menu-Off\nMenu: trigger Menu-On", output);
    }

    [Fact]
    public void WalkingButtonsMoveTheRobotAndAreIgnoredWhileItIsBusy()
    {
        App.Settings(AppSettings.BluetoothType, "bluetooth");
        string output = App.Run("MobBobMain", App.ConnectClassic, "click Forward", "click Backward", "wait 2.1", "click Left", "wait 2.1", "click Right", "click Stop", "wait 0.1");
        // The pattern fixes the order: the face turns Happy, one of three lines is said, then FW,2
        // is sent. Backward clicked right away sends nothing, and wait 2.1 lets Left through.
        Assert.Matches("Face: trigger Happy\nsays: (Walking forward\\.|OK\\. Here I come\\.|Full steam ahead\\.)\nrobot: <FW,2>", output);
        Assert.DoesNotContain("<BW", output);
        Assert.Contains("robot: <LT,2>", output);
        Assert.Contains("robot: <RT,2>", output);
        Assert.Contains("says: Stopping.\nrobot: <ST>", output);
    }

    [Fact]
    public void AnimationButtonsSendEachMoveWithItsLineAndCanCloseTheMenu()
    {
        // With WaitForMobBobResponseCodes set to "false", the eleven clicks each send at once.
        // Each send follows a Menu-Off trigger because AutoClose was turned on first.
        App.Settings(AppSettings.BluetoothType, "bluetooth", AppSettings.WaitForMobBobResponseCodes, "false");
        string output = App.Run("MobBobMain", App.ConnectClassic, "click NextPage", "wait 0.1", "click AutoClose",
            "click Shake", "click Bounce", "click Wobble", "click WobbleLeft", "click WobbleRight", "click TapFeet",
            "click TapLeftFoot", "click TapRightFoot", "click ShakeLegs", "click ShakeLeftLeg", "click ShakeRightLeg", "wait 0.1");
        Assert.Contains("AutoCloseText: AUTO CLOSE: ON", output);
        string[] sent = { "SH,4", "BN,4", "WB,4", "WL,2", "WR,2", "TF,4", "TL,4", "TR,4", "LS,2", "LL,2", "RL,2" };
        foreach (string command in sent)
            Assert.Contains("Menu: trigger Menu-Off\nrobot: <" + command + ">", output);
        Assert.Contains("says: Watch me twist!", output);
        Assert.Contains("says: Let me shake that out...", output);
        // Splitting at "says: " gives one piece more than the number of spoken lines, so 12 pieces
        // mean 11 lines, one for each move.
        Assert.Equal(11, output.Split("says: ").Length - 1);
    }

    [Fact]
    public void SpeechTestPageShowsWhatWasSaidAndSaysItBack()
    {
        App.Settings(AppSettings.SkipConnectSetting, "true");
        string output = App.Run("MobBobMain", "wait 0.2", "click PrevPage", "click Listen", "wait 0.1", "look", "hear hello robot", "wait 0.1", "look");
        string[] looks = output.Split("--- MobBobMain");
        // The Listen button is disabled while listening. After "hear" delivers the phrase with
        // confidence 1, the button is enabled again and the phrase is said back.
        Assert.Contains("Listen [button, disabled]", looks[1]);
        Assert.Contains("Confidence: 1\nOutput: hello robot\nsays: hello robot", output);
        Assert.Contains("Listen [button]", looks[2]);
    }
}
