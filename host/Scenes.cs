/*
 * Builds each scene's object tree in code. Register pairs the three scene names with builder
 * methods. Each builder creates GameObjects through Add, stores the created parts in the scripts'
 * public fields and attaches click handlers through Button, which both wires the click and returns
 * the button for storing. Objects created with a null parent are roots, the starting points of the
 * host's Look printout. Objects deactivated here stay out of reach of host commands until a script
 * activates them; in the main scene the connect panels, face and menu all start inactive.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the app's scenes in code, as the engine's editor would: the scripts' objects, their
/// public fields, and each button joined to the handler its script has for it.
/// </summary>
public static class Scenes
{
    public static void Register()
    {
        // Program.Main loads MobBobStartMenu by default, and BuildStartMenu points the start
        // menu's NextScene at MobBobMain.
        Engine.RegisterScene("MobBobStartMenu", BuildStartMenu);
        Engine.RegisterScene("MobBobMain", BuildMain);
        Engine.RegisterScene("BluetoothTest", BuildBluetoothTest);
    }

    private static void BuildStartMenu()
    {
        MobBobStartMenu menu = Add<MobBobStartMenu>("StartMenu", null);
        // Each handler is a method group of the menu script, so a click runs that method on this
        // very instance.
        menu.BTLEConnectButton = Button("BTLE", menu.transform, menu.BTLEConnectClicked);
        menu.BluetoothConnectButton = Button("Bluetooth", menu.transform, menu.BluetoothConnectClicked);
        menu.SkipConnectButton = Button("Skip", menu.transform, menu.SkipConnectClicked);
        menu.CameraFlipToggle = Add<Toggle>("CameraFlip", menu.transform);
        menu.WaitForResponsesToggle = Add<Toggle>("WaitForResponses", menu.transform);
        menu.FadeOutImage = FadeImage("FadeOut", menu.transform);
        // Must match one of the names registered in Register.
        menu.NextScene = "MobBobMain";
    }

    private static void BuildMain()
    {
        // Added as roots; SpeechControl and VisionPanel get no field links here, and VisionPanel's
        // object also gets a Renderer component.
        MobBobMain main = Add<MobBobMain>("MobBobMain", null);
        Add<SpeechControl>("SpeechControl", null);
        Add<VisionPanel>("VisionPanel", null).gameObject.AddComponent<Renderer>();

        main.MobBobFace = Add<Animator>("Face", null);
        // The face starts inactive; MobBobMain.ShowMobBobFace activates it, which MobBobMain.Start
        // does at once when the SkipConnect setting is "true".
        main.MobBobFace.gameObject.SetActive(false);
        // Lambdas are used because ShowMenu takes a bool; as children of the face, these two
        // buttons can be clicked only while the face is active.
        Button("ShowMenu", main.MobBobFace.transform, () => main.ShowMenu(true));
        Button("HideMenu", main.MobBobFace.transform, () => main.ShowMenu(false));

        MenuControl menu = Add<MenuControl>("Menu", null);
        menu.gameObject.AddComponent<Animator>();
        // Starts inactive with every page below it, so no page button can be clicked before
        // ShowMobBobFace activates the menu.
        menu.gameObject.SetActive(false);
        main.MenuControlRef = menu;

        // Button names are what the host's click command uses; a name only has to be unique among
        // objects shown at the same time, since Shown takes the first active match.
        WalkingPage walking = Add<WalkingPage>("WalkingPage", menu.transform);
        Button("Forward", walking.transform, walking.ForwardButton);
        Button("Backward", walking.transform, walking.BackwardButton);
        Button("Left", walking.transform, walking.LeftButton);
        Button("Right", walking.transform, walking.RightButton);
        Button("Stop", walking.transform, walking.StopButton);

        AnimationPage animation = Add<AnimationPage>("AnimationPage", menu.transform);
        animation.AutoCloseToggleButton = Button("AutoClose", animation.transform, animation.ToggleAutoCloseButton);
        // The label is a child of the button it labels, so Look prints it indented under the
        // button.
        animation.AutoCloseToggleButtonText = Text("AutoCloseText", animation.AutoCloseToggleButton.transform, "AUTO CLOSE: OFF");
        Button("Shake", animation.transform, animation.ShakeButton);
        Button("Bounce", animation.transform, animation.BounceButton);
        Button("Wobble", animation.transform, animation.WobbleButton);
        Button("WobbleLeft", animation.transform, animation.WobbleLeftButton);
        Button("WobbleRight", animation.transform, animation.WobbleRightButton);
        Button("TapFeet", animation.transform, animation.TapFeetButton);
        Button("TapLeftFoot", animation.transform, animation.TapLeftFootButton);
        Button("TapRightFoot", animation.transform, animation.TapRightFootButton);
        Button("ShakeLegs", animation.transform, animation.ShakeLegsButton);
        Button("ShakeLeftLeg", animation.transform, animation.ShakeLeftLegButton);
        Button("ShakeRightLeg", animation.transform, animation.ShakeRightLegButton);

        FaceDetectionPage faces = Add<FaceDetectionPage>("FaceDetectionPage", menu.transform);
        // Each locator is a plain transform parented under its own page.
        faces.VisionPanelLocator = new GameObject("FaceLocator").transform;
        faces.VisionPanelLocator.parent = faces.transform;

        BlobDetectionPage ball = Add<BlobDetectionPage>("BlobDetectionPage", menu.transform);
        ball.VisionPanelLocator = new GameObject("BallLocator").transform;
        ball.VisionPanelLocator.parent = ball.transform;
        ball.DetectionViewToggle = Add<Toggle>("DetectionView", ball.transform);
        ball.HueSlider = Add<Slider>("Hue", ball.transform);
        Button startStop = Button("StartStop", ball.transform, ball.HandleStartStopButtonClicked);
        // The image goes onto the button's own object, so the button and StartStopButtonImage
        // share one GameObject.
        ball.StartStopButtonImage = startStop.gameObject.AddComponent<Image>();
        ball.StartStopButtonText = Text("StartStopText", startStop.transform, "Start");
        Button("SaveHue", ball.transform, ball.HandleSaveHueButtonClicked);

        VoiceInteractionPage voice = Add<VoiceInteractionPage>("VoiceInteractionPage", menu.transform);
        voice.VisionPanelLocator = new GameObject("VoiceLocator").transform;
        voice.VisionPanelLocator.parent = voice.transform;
        voice.StatusText = Text("VoiceStatus", voice.transform, "");

        SpeechRecogTestPage speech = Add<SpeechRecogTestPage>("SpeechRecogTestPage", menu.transform);
        speech.StartListenButton = Button("Listen", speech.transform, speech.StartSpeechRecog);
        speech.ConfidenceText = Text("Confidence", speech.transform, "");
        speech.OutputText = Text("Output", speech.transform, "");

        // The array holds these six pages in this order; PersistentPage is not among them and is
        // created afterwards.
        menu.Pages = new MenuPage[] { walking, animation, faces, ball, voice, speech };

        PersistentPage persistent = Add<PersistentPage>("PersistentPage", menu.transform);
        Button("Exit", persistent.transform, persistent.ExitButtonClicked);
        // The next and previous buttons hang off the menu itself rather than off a page.
        Button("NextPage", menu.transform, menu.GoToNextPage);
        Button("PrevPage", menu.transform, menu.GoToPrevPage);

        FadeOutWipe wipe = Add<FadeOutWipe>("FadeOutWipe", null);
        // The fade image starts transparent and inactive; see FadeImage.
        wipe.FadeImage = FadeImage("Fade", wipe.transform);

        ConnectPanelBluno bluno = Add<ConnectPanelBluno>("ConnectPanelBluno", null);
        bluno.MobBobStatusText = Text("BlunoStatus", bluno.transform, "");
        bluno.ConnectBlunoButton = Button("ConnectBluno", bluno.transform, bluno.ConnectBlunoClicked);
        bluno.ConnectHM10Button = Button("ConnectHM10", bluno.transform, bluno.ConnectHM10Clicked);
        bluno.ScanDirectlyForDeviceServiceToggle = Add<Toggle>("ScanOnlyService", bluno.transform);
        Button("BlunoBack", bluno.transform, bluno.BackButtonClicked);
        // Each connect panel gets the main controller and the wipe, and main gets both panels
        // back, so either side can reach the other.
        bluno.MobBobMainRef = main;
        bluno.FadeOutWipeRef = wipe;
        // Inactive at build; MobBobMain.Start activates one of the two panels according to the
        // SkipConnect and BluetoothType settings.
        bluno.gameObject.SetActive(false);
        main.ConnectPanelBlunoRef = bluno;

        ConnectPanelBluetooth bluetooth = Add<ConnectPanelBluetooth>("ConnectPanelBluetooth", null);
        bluetooth.SelectDeviceButton = Button("SelectDevice", bluetooth.transform, bluetooth.SelectDeviceClicked);
        bluetooth.DeviceNameText = Text("DeviceName", bluetooth.transform, "");
        bluetooth.MobBobStatusText = Text("BluetoothStatus", bluetooth.transform, "");
        bluetooth.ConnectButton = Button("Connect", bluetooth.transform, bluetooth.ConnectButtonClicked);
        bluetooth.ConnectButtonText = Text("ConnectText", bluetooth.ConnectButton.transform, "Connect");
        Button("BluetoothBack", bluetooth.transform, bluetooth.BackButtonClicked);
        bluetooth.MobBobMainRef = main;
        bluetooth.FadeOutWipeRef = wipe;
        bluetooth.gameObject.SetActive(false);
        main.ConnectPanelBluetoothRef = bluetooth;

        Text debugText = Text("DebugText", null, "");
        // It is set up by tag and component only; no script field here refers to it.
        debugText.gameObject.tag = "DebugText";
        debugText.gameObject.AddComponent<HideDebugTextWhenDisabled>();
    }

    private static void BuildBluetoothTest()
    {
        // This BluetoothModule lives in the scene, unlike the one BTModule creates and keeps
        // across scene loads.
        Add<BluetoothModule>("BluetoothModule", null);
        PanelControl panel = Add<PanelControl>("Panel", null);
        panel.ShowDevicesButton = Button("ShowDevices", panel.transform, panel.ShowDevicesClicked);
        panel.SelectedDeviceText = Text("SelectedDevice", panel.transform, "");
        panel.DeviceInputField = Add<InputField>("DeviceInput", panel.transform);
        panel.CopyDeviceButton = Button("CopyDevice", panel.transform, panel.CopyDeviceClicked);
        panel.ConnectButton = Button("Connect", panel.transform, panel.ConnectClicked);
        panel.DisconnectButton = Button("Disconnect", panel.transform, panel.DisconnectClicked);
        panel.StatusText = Text("Status", panel.transform, "");
        panel.ReceivedText = Text("Received", panel.transform, "");
        panel.ForwardButton = Button("Forward", panel.transform, panel.ForwardClicked);
        panel.BackwardButton = Button("Backward", panel.transform, panel.BackwardClicked);
        panel.LeftButton = Button("Left", panel.transform, panel.LeftClicked);
        panel.RightButton = Button("Right", panel.transform, panel.RightClicked);
    }

    private static T Add<T>(string name, Transform parent) where T : Component, new()
    {
        GameObject go = new GameObject(name);
        // The parent is set before the component is added; a null parent leaves the object a root.
        go.transform.parent = parent;
        return go.AddComponent<T>();
    }

    private static Button Button(string name, Transform parent, Action onClick)
    {
        Button button = Add<Button>(name, parent);
        // The listener is added, not assigned, so more listeners can still be attached to the
        // returned button.
        button.onClick.AddListener(onClick);
        return button;
    }

    private static Text Text(string name, Transform parent, string text)
    {
        Text t = Add<Text>(name, parent);
        t.text = text;
        return t;
    }

    /// <summary>A full-screen black image, hidden until a fade shows it.</summary>
    private static Image FadeImage(string name, Transform parent)
    {
        Image image = Add<Image>(name, parent);
        // Black with alpha 0, so it stays invisible until its alpha is raised, and while it is
        // inactive Look leaves it out.
        image.color = new Color(0f, 0f, 0f, 0f);
        image.gameObject.SetActive(false);
        return image;
    }
}
