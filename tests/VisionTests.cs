/*
 * Builds camera images with OpenCvSharp, saves them to files, and feeds their paths to the
 * scripted runner through "camera" steps, with "camera none" taking the input away. Page clicks
 * pick the face, ball or voice page, and the tests match each spoken reply against the robot
 * command that follows it in the output. Several patterns list alternative replies, so any one of
 * them passes.
 */
using System.IO;
using OpenCvSharp;
using Xunit;

public class VisionTests
{
    /// <summary>
    /// Dots are escaped for the regex, and the trailing newline lets a robot line be matched
    /// directly after the reply.
    /// </summary>
    private const string FoundYou = "says: (Peek a boo\\. I see you!|That's where you are\\.|I found you!|There you are!)\n";

    /// <summary>
    /// Builds a grey image 240 wide and 320 high, since Mat takes rows first, with a filled red
    /// circle: OpenCV orders channels blue, green, red, and a thickness of -1 fills the circle. A y
    /// of 160 is the vertical middle, and an x of 120 is the horizontal centre, while 40 lies well
    /// to the left. A larger radius looks like a closer ball.
    /// </summary>
    private static string Ball(int x, int radius)
    {
        Mat view = new Mat(320, 240, MatType.CV_8UC3, new Scalar(160, 160, 160));
        Cv2.Circle(view, new Point(x, 160), radius, new Scalar(0, 0, 255), -1);
        return App.Camera(view, Path.Combine(App.Folder(), "ball.png"));
    }

    [VisionFact]
    public void FaceDetectionGreetsAFaceMissesItAndAnswersNodsAndShakes()
    {
        App.Settings(AppSettings.BluetoothType, "bluetooth");
        string face = App.Camera(App.FaceView(40, 80), Path.Combine(App.Folder(), "face.png"));
        // For the nod the first sequence stays at 40 while the second moves 60, 80, 100, 80; the
        // shake moves the first sequence and holds the second at 80.
        string nod = App.Moving(new[] { 40, 40, 40, 40 }, new[] { 60, 80, 100, 80 });
        string shake = App.Moving(new[] { 20, 40, 60, 40 }, new[] { 80, 80, 80, 80 });
        // Two NextPage clicks reach the face page, where a face, no input, a nod and a shake are
        // shown in turn, with waits long enough for each reply.
        string output = App.Run("MobBobMain", App.ConnectClassic, "click NextPage", "click NextPage", "wait 0.1",
            "camera " + face, "wait 2", "camera none", "wait 3", "camera " + nod, "wait 4", "camera " + shake, "wait 3");
        // Finding the face sends <WB,1>, losing it sends <LS,1>, a nod sends <BN,2> and a shake
        // <SH,2>, each on the line right after its reply.
        Assert.Matches(FoundYou + "robot: <WB,1>", output);
        Assert.Matches("says: (Where did you go\\?|Hey! Come back!|Are you hiding\\?|Come out, come out, wherever you are!)\nrobot: <LS,1>", output);
        Assert.Matches("says: (Yes\\. yes!|One hunder percent yes!|Yes sir ree!|Roger, roger\\.)\nrobot: <BN,2>", output);
        Assert.Matches("says: (No, no, no\\.|No way, hosay\\.|Nope!|That's a negative!)\nrobot: <SH,2>", output);
    }

    [VisionFact]
    public void CameraFlipSettingTurnsFramesTheOtherWayForTheShownPage()
    {
        App.Settings(AppSettings.SkipConnectSetting, "true", AppSettings.FlipCameraSetting, "true");
        // The face image is made with the extra argument set, and the test expects it to be found
        // with the flip setting on.
        string face = App.Camera(App.FaceView(40, 80), Path.Combine(App.Folder(), "face.png"), true);
        string output = App.Run("MobBobMain", "wait 0.2", "click NextPage", "click NextPage", "wait 0.1",
            "camera " + face, "wait 1.5", "look", "click NextPage", "wait 0.1", "look");
        Assert.Matches(FoundYou, output);
        // looks[1] is the face page and looks[2] the page after NextPage, where the vision panel
        // has moved under the ball locator.
        string[] looks = output.Split("--- MobBobMain");
        Assert.Contains("    FaceLocator\n      VisionPanel\n", looks[1]);
        Assert.Contains("    BallLocator\n      VisionPanel\n", looks[2]);
        Assert.DoesNotContain("FaceLocator", looks[2]);
    }

    [VisionFact]
    public void BallTrackingSteersTowardTheBallAndStopsCloseToIt()
    {
        App.Settings(AppSettings.BluetoothType, "bluetooth");
        // Three PrevPage clicks reach the ball page; a small ball is followed by a large one, then
        // no input for five seconds.
        string output = App.Run("MobBobMain", App.ConnectClassic, "click PrevPage", "click PrevPage", "click PrevPage", "wait 0.1",
            "slide Hue 120", "camera " + Ball(120, 15), "click StartStop", "wait 3", "look",
            "camera " + Ball(120, 55), "wait 3", "camera none", "wait 5");
        Assert.Contains("StartStopText: Stop", output);
        Assert.Contains("StartStop [button] RGBA(1.000, 0.000, 0.000, 1.000)", output);
        // The small centred ball leads to <FW,1>, the large one to <BW,1>, and a long absence to a
        // spoken remark.
        Assert.Contains("says: OK. Here I come!\nrobot: <FW,1>", output);
        Assert.Contains("says: I think that's close enough.\nrobot: <BW,1>", output);
        Assert.Contains("says: Umm. I haven't seen the ball for a while.", output);
    }

    [VisionFact]
    public void SavedHueIsClampedAndAnOffCentreBallTurnsTheRobot()
    {
        App.Settings(AppSettings.BluetoothType, "bluetooth");
        // A hue of 250 is saved, the page is left and reopened, and the look shows it held at 179,
        // the top of OpenCV's 8-bit hue range; a ball at x 40 then lies left of centre.
        string output = App.Run("MobBobMain", App.ConnectClassic, "click PrevPage", "click PrevPage", "click PrevPage", "wait 0.1",
            "slide Hue 250", "click SaveHue", "click NextPage", "click PrevPage", "wait 0.1", "look",
            "slide Hue 120", "toggle DetectionView", "camera " + Ball(40, 20), "click StartStop", "wait 2");
        Assert.Contains("Hue = 179", output);
        Assert.Contains("robot: <RT,1>", output);
        Assert.DoesNotContain("Error", output);
    }

    [VisionFact]
    public void VoicePageListensToAFaceAndCarriesOutWhatItHears()
    {
        App.Settings(AppSettings.BluetoothType, "bluetooth");
        string face = App.Camera(App.FaceView(40, 80), Path.Combine(App.Folder(), "face.png"));
        // Two PrevPage clicks reach the voice page, and each "hear" step hands it a phrase while
        // the face is in view.
        string output = App.Run("MobBobMain", App.ConnectClassic, "click PrevPage", "click PrevPage", "wait 0.1", "camera " + face,
            "hear go forward", "hear hello", "hear I like robots", "wait 12");
        Assert.Matches("says: (Okay\\. I'm going forward\\.|Alright\\. Forward it is\\.|Okay\\. Let's go forward\\.)", output);
        Assert.Contains("robot: <FW,1>", output);
        // A greeting makes the robot move first and speak after, while a phrase it cannot map is
        // spoken back as heard.
        Assert.Matches("robot: <BN,2>\nsays: (Hi there\\.|Howdy\\.|Greetings\\.|Ga Day, mate\\.)", output);
        Assert.Contains("says: I like robots", output);
        Assert.Equal(4, App.Count(output, "VoiceStatus: Listening"));
    }

    [VisionFact]
    public void VoicePageDropsNoSpeechInputAndAnswersANod()
    {
        App.Settings(AppSettings.BluetoothType, "bluetooth");
        string nod = App.Moving(new[] { 40, 40, 40, 40 }, new[] { 60, 80, 100, 80 });
        // With no "hear" steps, the long wait lets the listening status clear without the
        // no-speech text being spoken, while the nod is still answered.
        string output = App.Run("MobBobMain", App.ConnectClassic, "click PrevPage", "click PrevPage", "wait 0.1", "camera " + nod, "wait 14");
        Assert.Contains("VoiceStatus: \n", output);
        Assert.DoesNotContain("says: No speech input", output);
        Assert.Matches("robot: <BN,2>\nsays: (Yes\\. yes!|One hunder percent yes!|Yes sir ree!|Roger, roger\\.)", output);
    }
}
