/*
 * Runs a voice-and-gesture conversation page: each camera frame raised by VisionPanel is searched
 * for a face, the face centre is tracked from frame to frame, and reversals of its movement are
 * counted into nod or shake gestures. Seeing a face steadily for over a second starts speech
 * recognition. Update polls the recognizer, maps recognized phrases or queued gestures to
 * commands, and runs each one through MobBobAction, which moves the robot, speaks a line and arms
 * a timer. While that timer or a robot command is running no new command runs, and once both
 * finish Update listens once more for a follow-on reply.
 */
using UnityEngine;
using UnityEngine.UI;
using OpenCVForUnity;

public class VoiceInteractionPage : MenuPage
{
    // Detect face.
    private Mat grayMat;
    private CascadeClassifier faceDetector;
    private Size faceDetectorMinSize;
    private Size faceDetectorMaxSize;
    /// <summary>
    /// Output of detectMultiScale, refilled on every processed frame.
    /// </summary>
    private MatOfRect faces;
    private Scalar faceRectColor;
    
    // Detect movement and look for "yes" or "no" gestures.
    private const float SCALE_FACTOR = 1.2f;
    /// <summary>
    /// Passed to detectMultiScale with SCALE_FACTOR: the step between searched scales and how many
    /// overlapping candidate detections a face needs to be kept.
    /// </summary>
    private const int   MIN_NEIGHBORS = 3;
    private const int   FLAGS = 2;

    /// <summary>
    /// Fractions of the shorter frame side, used in Activate for the smallest and largest face size
    /// searched and for the smallest per-frame centre shift that counts as movement.
    /// </summary>
    private const float MIN_SIZE_PROPORTIONAL = 0.25f;
    private const float MAX_SIZE_PROPORTIONAL = 1.0f;
    private const double MIN_GESTURE_MOVEMENT_PROPORTIONAL = 0.04f;

    /// <summary>
    /// Recognizer results that Update treats as no speech and discards.
    /// </summary>
    private const string NO_SPEECH_INPUT = "No speech input";
    private const string NO_MATCH        = "No match";

    // Dialogue
    private string[] foundYouLines = 
    {
        "Peek a boo. I see you!",
        "That's where you are.",
        "I found you!",
        "There you are!"
    };

    private string[] lostYouLines = 
    {
        "Where did you go?",
        "Hey! Come back!",
        "Are you hiding?",
        "Come out, come out, wherever you are!"
    };

    /// <summary>
    /// Spoken after a recognized nod or shake, one line picked by RandomLine.
    /// </summary>
    private string[] nodLines =
    {
        "Yes. yes!",
        "One hunder percent yes!",
        "Yes sir ree!",
        "Roger, roger."
    };

    private string[] shakeLines =
    {
        "No, no, no.",
        "No way, hosay.",
        "Nope!",
        "That's a negative!"
    };

    private string[] greetingLines =
    {
        "Hi there.",
        "Howdy.",
        "Greetings.",
        "Ga Day, mate."
    };

    private string[] greeting2Lines =
    {
        "Very well, thank you.",
        "I'm great!",
        "Fantastic!",
        "Wonderful now that you're here."
    };

    private string[] forwardLines =
    {
        "Okay. I'm going forward.",
        "Alright. Forward it is.",
        "Okay. Let's go forward."
    };

    private string[] leftLines =
    {
        "OK. I'm turning left.",
        "OK. Left it is.",
        "Alright. Let's go left."
    };

    private string[] rightLines =
    {
        "OK. I'm turning right.",
        "OK. Right it is.",
        "Alright. Let's go right."
    };

    private string[] backwardLines =
    {
        "OK. I'm backing up.",
        "OK. Backwards it is.",
        "Alright. Let's back up."
    };

    private string[] favouritePersonLines = 
    {
        "That's easy. You, of course.",
        "It's you! Who else would it be?",
        "I'm too embarassed to say..."
    };

    private string[] goodbyeLines =
    {
        "See you next time."
    };

    /// <summary>
    /// Refreshed from PlayerPrefs on each Activate; when true, the robot's CommandInProgress flag
    /// also counts as busy, not only the local timer.
    /// </summary>
    private bool    useResponseCode = true;
    
    public Transform VisionPanelLocator;
    public Text StatusText;

    /// <summary>
    /// Set once the detector and buffers are built, so later activations reuse them.
    /// </summary>
    private bool    initDone;

    private MobBobMain MobBobMainRef;
    /// <summary>
    /// Whether the previous processed frame had a face; compared with the current frame to pick the
    /// SeeFaceState.
    /// </summary>
    private bool seeFace;

    private enum SeeFaceState { NoFaceVisible, FaceVisible, FaceFound, FaceLost };
    private SeeFaceState currFaceState;
    /// <summary>
    /// Seconds spent in currFaceState, measured from timeAtFaceStateChange, which is set to
    /// Time.time whenever the state changes.
    /// </summary>
    private float timeInCurrFaceState;
    private float timeAtFaceStateChange = -1.0f;
    /// <summary>
    /// Latches when listening is triggered for a visible face, so one sighting starts recognition
    /// only once; cleared after more than a second with no face.
    /// </summary>
    private bool alreadySaidISawYou;
    private enum HeadGesture { None, Nod, Shake };

    /// <summary>
    /// Set in Activate from the shorter frame side; a centre shift must exceed it to count as a
    /// direction.
    /// </summary>
    private double minGestureMovement;
    /// <summary>
    /// Previous frame's face centre, -1 when no face was seen.
    /// </summary>
    private double lastFaceCenterX;
    private double lastFaceCenterY;

    /// <summary>
    /// True from StartSpeech until Update receives a non-empty result; while set, queued commands
    /// wait and no new listen starts.
    /// </summary>
    private bool waitingForSpeechToTextResponse;
    private string currRecognizedSpeech = string.Empty;
    /// <summary>
    /// Pending command, set by speech in Update or by gestures in the frame handler and cleared
    /// when executed.
    /// </summary>
    private enum UserCommands { None, Forward, Backward, Left, Right, Greeting1, Greeting2, Goodbye, FavouritePerson, HeadNod, HeadShake };
    private UserCommands currRecognizedCommand;
    /// <summary>
    /// Starts true so no follow-on listen happens before the first action; MobBobAction clears it
    /// and Update sets it again when it starts the one follow-on listen.
    /// </summary>
    private bool attemptedFollowOnCommand = true;

    /// <summary>
    /// Seconds left of the current action's time-out, counted down in Update.
    /// </summary>
    private float mobBobActionTimer;

    // Recognize Body Gestures
    private int numHorizFaceChanges;
    /// <summary>
    /// Number of direction reversals seen per axis in the current window, compared with
    /// GESTURE_COUNT_NEEDED in CheckGesture.
    /// </summary>
    private int numVertFaceChanges;
    /// <summary>
    /// Last non-zero direction per axis (0 before any movement), so only a change of sign is
    /// counted.
    /// </summary>
    private int lastFaceHorizDirection;
    private int lastFaceVertDirection;
    private const float GESTURE_TIMEOUT = 2.0f; // if counter goes longer than this, reset the count.
    private const int GESTURE_COUNT_NEEDED = 4;
    /// <summary>
    /// Start of the current counting window per axis; a change arriving more than GESTURE_TIMEOUT
    /// after it restarts the count.
    /// </summary>
    private float horizGestureStartTime;
    private float vertGestureStartTime;
    /// <summary>
    /// CheckGesture returns None for BETWEEN_GESTURE_TIMEOUT after this; it is set on a recognized
    /// gesture and when a face is found or lost for over a second.
    /// </summary>
    private float gestureRecognizedTime;
    private const float BETWEEN_GESTURE_TIMEOUT = 1.0f;

    /// <summary>
    /// Use this for initialization.
    /// </summary>
    void Start ()
    {
        // Used to speak every line, so it must exist in the scene before any action runs.
        MobBobMainRef = FindObjectOfType<MobBobMain>();    
    }
    
	public override void Activate ()
    {
        // Any stored value other than "true" turns off waiting on robot response codes.
        string resp = PlayerPrefs.GetString(AppSettings.WaitForMobBobResponseCodes, "true");
        useResponseCode = resp == "true";

        VisionPanel visionPanel = VisionPanel.GetInstance();

        // Detector and buffers are built on the first successful activation only, because their
        // sizes come from the VisionPanel frame size, known only after its init.
        if (!initDone)
        {
            if (!visionPanel.InitDone)
            {
                Debug.LogWarning(this + " - Activate() - Trying to use VisionPanel before it's finished it's init. Abort Activate.");
                // Returning here skips subscribing, attaching the panel and base.Activate, so the
                // page must be activated again once VisionPanel.InitDone is true.
                return;
            }

            int width  = visionPanel.MatWidth;
            int height = visionPanel.MatHeight;

            // Sizes scale with the shorter side. For a 240x320 frame: small = 240, faces from 60
            // to 240 pixels are searched, and the centre must move more than about 9.6 pixels
            // between frames to count as movement.
            int small;
            if (height < width) { small = height; }
            else { small = width; }

            double minSize = (MIN_SIZE_PROPORTIONAL * small);
            faceDetectorMinSize = new Size(minSize, minSize);

            double maxSize = (MAX_SIZE_PROPORTIONAL * small);
            faceDetectorMaxSize = new Size(maxSize, maxSize);

            minGestureMovement = MIN_GESTURE_MOVEMENT_PROPORTIONAL * small;

            // Single-channel buffer the size of the panel's output Mat, reused every frame for the
            // grayscale copy.
            grayMat = new Mat(height, width, CvType.CV_8UC1);

            faceDetector = new CascadeClassifier(Utils.getFilePath("haarcascade_frontalface_alt.xml"));

            faces = new MatOfRect();
            faceRectColor = new Scalar(0, 0, 255);

            initDone = true;
        }

        // Subscribed on each Activate and removed in Deactivate, keeping one registration per
        // activation.
        visionPanel.ProcessNewFrameEvent += ProcessNewFrameHandler;
        visionPanel.AttachToLocator(VisionPanelLocator.transform);
        visionPanel.Activate();

        // Clears any listen left pending from an earlier activation.
        waitingForSpeechToTextResponse = false;

        StatusText.text = string.Empty;

        base.Activate();
    }
    
    public override void Deactivate ()
    {
        waitingForSpeechToTextResponse = false;

        StatusText.text = string.Empty;

        VisionPanel visionPanel = VisionPanel.GetInstance();
        if (visionPanel != null)
        {
            // Unsubscribed before the panel is deactivated, so no further frames reach this page.
            visionPanel.ProcessNewFrameEvent -= ProcessNewFrameHandler;
            visionPanel.Deactivate();
            visionPanel.DetachFromLocator();
        }

        base.Deactivate();
    }
    
    /// <summary>
    /// Called for every new camera frame VisionPanel raises, before the panel copies rgbaMat into
    /// its texture, so the rectangle drawn here appears on screen. Turns the frame into a face
    /// state, a movement direction per axis and a possible gesture, then starts listening or queues
    /// a command.
    /// </summary>
    void ProcessNewFrameHandler(Mat rgbaMat)
    {
        // Process video frame to detect a face.
        Imgproc.cvtColor(rgbaMat, grayMat, Imgproc.COLOR_RGBA2GRAY);
        // Histogram equalisation evens out brightness in the grayscale copy before the cascade
        // runs on it.
        Imgproc.equalizeHist(grayMat, grayMat);

        if (faceDetector != null)
            faceDetector.detectMultiScale(grayMat,     // Image
                                          faces,       // Objects
                                          SCALE_FACTOR,
                                          MIN_NEIGHBORS,
                                          FLAGS,
                                          faceDetectorMinSize,
                                          faceDetectorMaxSize);
        
        // Check for faces
        bool    seeFaceInFrame = false;
        double  faceCenterX    = -1;
        double  faceCenterY    = -1;

        // Only the first detected rectangle is tracked.
        OpenCVForUnity.Rect[] facesArray = faces.toArray();
        if (facesArray.Length > 0)
        {
            OpenCVForUnity.Rect f = facesArray[0]; // use first face found only.
            double x = f.x;
            double y = f.y;
            double w = f.width;
            double h = f.height;

            double xTo = x + w;
            double yTo = y + h;
            Core.rectangle(rgbaMat, new Point(x, y), new Point(xTo, yTo), faceRectColor, 2);

            // Centre of the box, e.g. x = 100 and w = 80 give 140.
            faceCenterX = x + (0.5 * w);
            faceCenterY = y + (0.5 * h);

            seeFaceInFrame = true;
        }

        // Update mobile robot face display
        SeeFaceState newFaceState;

        // Four states from this frame and the last: FaceFound and FaceLost last exactly one frame,
        // because the next frame with the same result becomes FaceVisible or NoFaceVisible.
        if (seeFaceInFrame && seeFace)
        {
            newFaceState = SeeFaceState.FaceVisible;
        }
        else if (seeFaceInFrame && !seeFace)
        {
            newFaceState = SeeFaceState.FaceFound;
        }
        else if (!seeFaceInFrame && seeFace)
        {
            newFaceState = SeeFaceState.FaceLost;
        }
        else
        {
            newFaceState = SeeFaceState.NoFaceVisible;
        }

        // A change restarts the clock, so timeInCurrFaceState is 0 on a state's first frame;
        // FaceFound to FaceVisible is itself a change, so visibility is timed from the second
        // frame with a face.
        if (newFaceState != currFaceState)
        {
            timeAtFaceStateChange = Time.time;
            timeInCurrFaceState = 0;
        }
        else
        {
            timeInCurrFaceState = Time.time - timeAtFaceStateChange;
        }

        seeFace = seeFaceInFrame;
        currFaceState = newFaceState;

        // Track face movement
        int faceHorizDirection = 0;
        int faceVertDirection = 0;
        
        // FaceVisible means the previous frame also had a face, so lastFaceCenter is a real
        // position here. Rightward movement gives +1; image y grows downward, so a larger y gives
        // -1 and upward movement +1. Shifts not above minGestureMovement leave a direction at 0.
        if (currFaceState == SeeFaceState.FaceVisible)
        {
            if (faceCenterX > lastFaceCenterX && (faceCenterX - lastFaceCenterX) > minGestureMovement)
            {
                faceHorizDirection = 1;
            }
            else if (faceCenterX < lastFaceCenterX && (lastFaceCenterX - faceCenterX) > minGestureMovement)
            {
                faceHorizDirection = -1;
            }

            if (faceCenterY > lastFaceCenterY && (faceCenterY - lastFaceCenterY) > minGestureMovement)
            {
                faceVertDirection = -1;
            }
            else if (faceCenterY < lastFaceCenterY && (lastFaceCenterY - faceCenterY) > minGestureMovement)
            {
                faceVertDirection = 1;
            }
        }
        
        // Save values for next loop.
        lastFaceCenterX = faceCenterX;
        lastFaceCenterY = faceCenterY;

        // Called every frame; an axis with direction 0 leaves that axis's count untouched.
        HeadGesture lastHeadGesture = CheckGesture(faceHorizDirection, faceVertDirection);

        // React to face movement
        if (!alreadySaidISawYou && currFaceState == SeeFaceState.FaceVisible && timeInCurrFaceState > 1.0f)
        {
            if (!MobBobActionInProgress)
            {
                alreadySaidISawYou = true;
                // Also starts the gesture cool-down.
                gestureRecognizedTime = Time.time;

                if (!waitingForSpeechToTextResponse)
                {
                    waitingForSpeechToTextResponse = true;
                    StatusText.text = "Listening";
                    SpeechRecognizer.StartSpeech();
                }
            }
        } 
        else if (alreadySaidISawYou && currFaceState == SeeFaceState.NoFaceVisible && timeInCurrFaceState > 1.0f)
        {
            alreadySaidISawYou = false;
            gestureRecognizedTime = Time.time;
        }

        else if (lastHeadGesture == HeadGesture.Nod && !MobBobActionInProgress && !waitingForSpeechToTextResponse)
        {
            currRecognizedCommand = UserCommands.HeadNod;
        }
        else if (lastHeadGesture == HeadGesture.Shake && !MobBobActionInProgress && !waitingForSpeechToTextResponse)
        {
            currRecognizedCommand = UserCommands.HeadShake;
        }
    }

    /// <summary>
    /// Each frame: poll for a speech result, map text to a command, run a pending command if idle,
    /// then count down the action timer and start a follow-on listen when due.
    /// </summary>
    void Update()
    {
        // Check for speech responses
        if (waitingForSpeechToTextResponse)
        {
            // An empty result means nothing has arrived yet, so polling continues next frame.
            currRecognizedSpeech = SpeechRecognizer.SpeechResult();

            if (currRecognizedSpeech.Length > 0)
            {
                waitingForSpeechToTextResponse = false;

                StatusText.text = string.Empty;

                // These markers become empty text, so they neither match a command nor reach the
                // repeat-back branch.
                if (currRecognizedSpeech == NO_SPEECH_INPUT || currRecognizedSpeech == NO_MATCH)
                {
                    currRecognizedSpeech = string.Empty;
                }

                SpeechRecognizer.reset();
            }
        }

        // Look for user speech commands
        if (currRecognizedSpeech.Length > 0)
        {
            // Matching is a case-insensitive substring search tested in order, and the first match
            // wins: "hello, how are you" gives Greeting1, not Greeting2. Text that matches nothing
            // leaves the command unchanged.
            string currSpeech = currRecognizedSpeech.Trim().ToLower();

            if (currSpeech.Contains("go forward"))
            {
                currRecognizedCommand = UserCommands.Forward;
            }
            else if (currSpeech.Contains("go backward"))
            {
                currRecognizedCommand = UserCommands.Backward;
            }
            else if (currSpeech.Contains("go left") || currSpeech.Contains("turn left"))
            {
                currRecognizedCommand = UserCommands.Left;
            }
            else if (currSpeech.Contains("go right") || currSpeech.Contains("turn right"))
            {
                currRecognizedCommand = UserCommands.Right;
            }

            else if (currSpeech.Contains("hello") || currSpeech.Contains("greetings"))
            {
                currRecognizedCommand = UserCommands.Greeting1;
            }
            else if (currSpeech.Contains("how are you"))
            {
                currRecognizedCommand = UserCommands.Greeting2;
            }
            else if (currSpeech.Contains("favorite person") || currSpeech.Contains("favourite person"))
            {
                currRecognizedCommand = UserCommands.FavouritePerson;
            }
            else if (currSpeech.Contains("goodbye") || currSpeech.Contains("good bye"))
            {
                currRecognizedCommand = UserCommands.Goodbye;
            }
        }

        // Do user commands
        if (!MobBobActionInProgress && !waitingForSpeechToTextResponse)
        {
            // Commands wait here while an action is in progress or a listen is pending, and stay
            // queued until run; a later value overwrites an earlier one.
            if (currRecognizedCommand == UserCommands.Forward)
            {
                MobBobAction(MobBobResponseType.Forward, RandomLine(forwardLines), 4.0f);
                Debug.Log("######### Forward!");

                currRecognizedCommand = UserCommands.None;
                currRecognizedSpeech = string.Empty;
            }
            else if (currRecognizedCommand == UserCommands.Backward)
            {
                MobBobAction(MobBobResponseType.Backward, RandomLine(backwardLines), 4.0f);
                Debug.Log("######### Backward!");

                currRecognizedCommand = UserCommands.None;
                currRecognizedSpeech = string.Empty;
            }
            else if (currRecognizedCommand == UserCommands.Left) 
            {
                MobBobAction(MobBobResponseType.Left, RandomLine(leftLines), 4.0f);
                Debug.Log("######### Left!");

                currRecognizedCommand = UserCommands.None;
                currRecognizedSpeech = string.Empty;
            }
            else if (currRecognizedCommand == UserCommands.Right) 
            {
                MobBobAction(MobBobResponseType.Right, RandomLine(rightLines), 4.0f);
                Debug.Log("######### Right!");

                currRecognizedCommand = UserCommands.None;
                currRecognizedSpeech = string.Empty;
            }

            else if (currRecognizedCommand == UserCommands.Greeting1)
            {
                MobBobAction(MobBobResponseType.Bounce, RandomLine(greetingLines));
                Debug.Log("######### Greeting!!");

                currRecognizedCommand = UserCommands.None;
                currRecognizedSpeech = string.Empty;
            }
            else if (currRecognizedCommand == UserCommands.Greeting2)
            {
                MobBobAction(MobBobResponseType.Wobble, RandomLine(greeting2Lines));
                Debug.Log("######### Greeting 2!!");

                currRecognizedCommand = UserCommands.None;
                currRecognizedSpeech = string.Empty;
            }
            else if (currRecognizedCommand == UserCommands.FavouritePerson)
            {
                MobBobAction(MobBobResponseType.ShakeLegs, RandomLine(favouritePersonLines));
                Debug.Log("######### Favourite Person!!");

                currRecognizedCommand = UserCommands.None;
                currRecognizedSpeech = string.Empty;
            }
            else if (currRecognizedCommand == UserCommands.Goodbye)
            {
                MobBobAction(MobBobResponseType.Wobble, RandomLine(goodbyeLines));
                Debug.Log("######### Goodbye!");

                currRecognizedCommand = UserCommands.None;
                currRecognizedSpeech = string.Empty;
            }
                
            else if (currRecognizedCommand == UserCommands.HeadNod)
            {
                // usually robot dialog is set before user reply, but here user is responding a visual gesture.
                MobBobAction(MobBobResponseType.Bounce, RandomLine(nodLines), 4.0f);
                Debug.Log("######### Head Nod!!");

                currRecognizedCommand = UserCommands.None;
            }
            else if (currRecognizedCommand == UserCommands.HeadShake)
            {
                // usually robot dialog is set before user reply, but here user is responding a visual gesture.
                MobBobAction(MobBobResponseType.Shake, RandomLine(shakeLines), 4.0f);
                Debug.Log("######### Head shake!!");

                currRecognizedCommand = UserCommands.None;
            }

            // Any other response we hear
            else if (currRecognizedSpeech.Length > 0)
            {
                // Unmatched speech is repeated back; MobBobAction has no branch for OK, so this
                // only speaks and arms the 3-second default timer.
                MobBobAction(MobBobResponseType.OK, currRecognizedSpeech);
                
                currRecognizedCommand = UserCommands.None;
                currRecognizedSpeech = string.Empty;
            }
        }

        // Timers - When MobBob movement animations complete, allow user talk capture to activate.
        if (mobBobActionTimer > 0)
        {
            // Counts down by frame time; once it reaches zero or below, the timer no longer counts
            // as busy.
            mobBobActionTimer -= Time.deltaTime;
        }
        else
        {
            // With response codes on, the follow-on listen also waits for the robot to report its
            // command finished.
            if (!useResponseCode || !MobBob.GetInstance().CommandInProgress)
            {
                // attemptedFollowOnCommand limits this to a single listen after each action.
                if (!attemptedFollowOnCommand && !waitingForSpeechToTextResponse)
                {
                    // Attempt to hear what the user said
                    waitingForSpeechToTextResponse = true;
                    StatusText.text = "Listening";
                    SpeechRecognizer.StartSpeech();

                    attemptedFollowOnCommand = true;
                }
            }
        }
    }

    /// <summary>
    /// Busy while the local timer runs or, when response codes are used, while the robot reports a
    /// command in progress.
    /// </summary>
    bool MobBobActionInProgress
    {
        get
        {
            return (mobBobActionTimer > 0) || (useResponseCode && MobBob.GetInstance().CommandInProgress);
        }
    }

    /// <summary>
    /// Ignored while an action is in progress. Maps the type to one robot call with a fixed count
    /// (1 for forward, backward and the leg shakes, 2 for the rest); types with no branch, such as
    /// OK, move nothing. Then speaks the dialogue if non-empty, arms the timer and allows one
    /// follow-on listen.
    /// </summary>
    private void MobBobAction(MobBobResponseType animation, string dialogue, float commandTimeOut = 3.0f)
    {
        if (!MobBobActionInProgress)
        {
            if (animation == MobBobResponseType.Forward)
            {
                MobBob.GetInstance().Forward(1);
            }
            else if (animation == MobBobResponseType.Backward)
            {
                MobBob.GetInstance().Backward(1);
            }
            else if (animation == MobBobResponseType.Left)
            {
                MobBob.GetInstance().Left(2);
            }
            else if (animation == MobBobResponseType.Right)
            {
                MobBob.GetInstance().Right(2);
            }
            else if (animation == MobBobResponseType.Shake)
            {
                MobBob.GetInstance().Shake(2);
            }
            else if (animation == MobBobResponseType.Bounce)
            {
                MobBob.GetInstance().Bounce(2);
            }
            else if (animation == MobBobResponseType.Wobble)
            {
                MobBob.GetInstance().Wobble(2);
            }
            else if (animation == MobBobResponseType.WobbleLeft)
            {
                MobBob.GetInstance().WobbleLeft(2);
            }
            else if (animation == MobBobResponseType.WobbleRight)
            {
                MobBob.GetInstance().WobbleRight(2);
            }
            else if (animation == MobBobResponseType.ShakeLegs)
            {
                MobBob.GetInstance().ShakeLegs(1);
            }
            else if (animation == MobBobResponseType.ShakeLegLeft)
            {
                MobBob.GetInstance().ShakeLeftLeg(1);
            }
            else if (animation == MobBobResponseType.ShakeLegRight)
            {
                MobBob.GetInstance().ShakeRightLeg(1);
            }
            else if (animation == MobBobResponseType.TapFeet)
            {
                MobBob.GetInstance().TapFeet(2);
            }
            else if (animation == MobBobResponseType.TapFootLeft)
            {
                MobBob.GetInstance().TapFootLeft(2);
            }
            else if (animation == MobBobResponseType.TapFootRight)
            {
                MobBob.GetInstance().TapFootRight(2);
            }

            if (dialogue.Length > 0)
            {
                MobBobMainRef.SayText(dialogue);
            }

            // Callers pass 4 seconds for movement, nod and shake; the other responses use the
            // 3-second default.
            mobBobActionTimer = commandTimeOut;
            attemptedFollowOnCommand = false;
        }
    }

    private void SayRandomLine(string[] lines)
    {
        int numLines = lines.Length;
        int lineNdx = Random.Range(0, numLines);
        MobBobMainRef.SayText(lines[lineNdx]);
    }

    private string RandomLine(string[] lines)
    {
        int numLines = lines.Length;
        // Random.Range with int bounds excludes the upper bound, so the index runs from 0 to
        // Length-1; the array must not be empty.
        int lineNdx = Random.Range(0, numLines);
        return lines[lineNdx];
    }

    /// <summary>
    /// Counts sign changes of movement direction per axis within a GESTURE_TIMEOUT window; four
    /// changes make a gesture, vertical as Nod and horizontal as Shake. Example: vertical changes
    /// at 10.0, 10.4, 10.8 and 11.2 s reach 4 within 2 s and return Nod.
    /// </summary>
    private HeadGesture CheckGesture(int faceHorizDirection, int faceVertDirection)
    {
        bool horizGestureDone = false;
        bool vertGestureDone = false;

        float time = Time.time;

        // During the cool-down, movement is not counted at all.
        if (time < (gestureRecognizedTime + BETWEEN_GESTURE_TIMEOUT))
        {
            return HeadGesture.None;
        }

        if (faceHorizDirection != 0 && faceHorizDirection != lastFaceHorizDirection)
        {
            // The window is only checked when a change arrives; a change more than 2 s after the
            // window start restarts the count with this change as the first.
            if ((time - horizGestureStartTime) > GESTURE_TIMEOUT)
            {
                numHorizFaceChanges = 0;
                horizGestureStartTime = time;
            }

            numHorizFaceChanges++;
            lastFaceHorizDirection = faceHorizDirection;

            if (numHorizFaceChanges >= GESTURE_COUNT_NEEDED)
            {
                horizGestureDone = true;
                numHorizFaceChanges = 0;
            }
        }

        if (faceVertDirection != 0 && faceVertDirection != lastFaceVertDirection)
        {
            if ((time - vertGestureStartTime) > GESTURE_TIMEOUT)
            {
                numVertFaceChanges = 0;
                vertGestureStartTime = time;
            }

            numVertFaceChanges++;
            lastFaceVertDirection = faceVertDirection;

            if (numVertFaceChanges >= GESTURE_COUNT_NEEDED)
            {
                vertGestureDone = true;
                numVertFaceChanges = 0;
            }
        }

        // Both axes completing on the same frame gives no gesture and starts no cool-down; both
        // counts were already reset to 0.
        if (vertGestureDone && horizGestureDone)
        {
            Debug.Log("Gesture - Ambiguous.");
            return HeadGesture.None;
        }
        else if (vertGestureDone)
        {
            gestureRecognizedTime = time;
            Debug.Log("Gesture - Nod.");
            return HeadGesture.Nod;
        }
        else if (horizGestureDone)
        {
            gestureRecognizedTime = time;
            Debug.Log("Gesture - Shake.");
            return HeadGesture.Shake;
        }
        else
        {
            return HeadGesture.None;
        }
    }
}
