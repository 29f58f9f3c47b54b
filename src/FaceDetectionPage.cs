using System;
using UnityEngine;
using OpenCVForUnity;

/// <summary>
/// Face detection page.
/// 									
/// This MenuPage detects a face looking at the MobBob robot. It has a custom concept of
/// a seen face - the face must be visible for at least one second. Once the face has been
/// visible for one second, it will look around and say it found it if you had gone missing,
/// or will look for it if you just appeared again after going missing.
/// It can also recognize simple head gestures and react in kind by nodding or shaking.
/// Note, there is a Settings option to only move the robot with response codes back from the
/// robot, or just send the command and ignore the response. If set to wait for response codes,
/// you will get much slower reactions and subtler movements, and fewer dropped commands if the
/// method detects two requests too fast.
/// </summary>
public class FaceDetectionPage : MenuPage {

	private enum HeadGesture {
		None,
		Nod,
		Shake
	};

	private enum SeeFaceState {
		NoFaceVisible,
		FaceVisible,
		FaceFound,
		FaceLost
	}

	/// <summary>
	/// Detector settings are passed straight to detectMultiScale; sizes are fractions of the
	/// shorter frame side.
	/// </summary>
	private const float SCALE_FACTOR = 1.2f;
	private const int MIN_NEIGHBORS = 3;
	private const int FLAGS = 2;
	private const float MIN_SIZE_PROPORTIONAL = 0.25f;
	private const float MAX_SIZE_PROPORTIONAL = 1.0f;
	/// <summary>
	/// 0.04 of a 480-pixel shorter side is about 19 pixels of centre movement per frame to count as
	/// a direction.
	/// </summary>
	private const double MIN_GESTURE_MOVEMENT_PROPORTIONAL = 0.04f;
	private const float GESTURE_TIMEOUT = 2f;
	/// <summary>
	/// Four direction reversals within GESTURE_TIMEOUT seconds make one gesture, for example right,
	/// left, right, left.
	/// </summary>
	private const int GESTURE_COUNT_NEEDED = 4;
	private const float BETWEEN_GESTURE_TIMEOUT = 1f;

	public Transform VisionPanelLocator;

	private Mat grayMat;
	private CascadeClassifier faceDetector;
	private Size faceDetectorMinSize;
	private Size faceDetectorMaxSize;
	private MatOfRect faces;
	private Scalar faceRectColor;
	private bool initDone = false;

	private MobBobMain MobBobMainRef;

	private bool seeFace = false;
	private SeeFaceState currFaceState = SeeFaceState.NoFaceVisible;
	/// <summary>
	/// Time.time when currFaceState last changed; timeInCurrFaceState is measured from here.
	/// </summary>
	private float timeAtFaceStateChange = -1;
	private float timeInCurrFaceState = 0;
	/// <summary>
	/// True after the greeting, false after the "lost you" line, so each is said once per
	/// appearance or absence.
	/// </summary>
	private bool alreadySaidISawYou = false;
	private bool useResponseCode = true;

	private double minGestureMovement;
	private double lastFaceCenterX;
	private double lastFaceCenterY;
	private int numHorizFaceChanges = 0;
	private int numVertFaceChanges = 0;
	private int lastFaceHorizDirection = 0;
	private int lastFaceVertDirection = 0;
	private float horizGestureStartTime = 0;
	private float vertGestureStartTime = 0;
	private float gestureRecognizedTime = 0;

	// Some speech dialog strings.
	private string[] foundYouLines =  { "Peek a boo. I see you!", "That's where you are.", "I found you!", "There you are!" };
	private string[] lostYouLines =  { "Where did you go?", "Hey! Come back!", "Are you hiding?", "Come out, come out, wherever you are!" };
	private string[] nodLines = { "Yes. yes!", "One hunder percent yes!", "Yes sir ree!", "Roger, roger." };
	private string[] shakeLines = { "No, no, no.", "No way, hosay.", "Nope!", "That's a negative!" };

	private void Start() {
		MobBobMainRef = FindObjectOfType<MobBobMain>();
	}

	public override void Activate() {
		string useCode = PlayerPrefs.GetString(AppSettings.WaitForMobBobResponseCodes, "true");
		useResponseCode = useCode == "true";

		VisionPanel visionPanelRef = VisionPanel.GetInstance();
		// Detector setup runs only once; if VisionPanel isn't ready, the whole Activate is skipped
		// and can be called again later.
		if (!initDone) {
			if (!visionPanelRef.InitDone) {
				Debug.LogWarning(this + " - Activate() - Trying to use VisionPanel before it's finished it's init. Abort Activate.");
				return;
			}
			// VisionPanel docs said it defaults to the first webcam it finds, so
			// don't worry about right or wrong camera.

			int projWidth = visionPanelRef.MatWidth;
			int projHeight = visionPanelRef.MatHeight;

			// I rotate the projection by 90 degrees with layout changes for the face detector, so matching proj Width and Height
			// for face detection.
			int faceWidth;
			// The shorter of width and height sets the face size limits, e.g. 640x480 gives
			// minimum 120 and maximum 480 pixels.
			if (projHeight < projWidth) {
				faceWidth = projHeight;
			} else {
				faceWidth = projWidth;
			}

			double minFaceSize = MIN_SIZE_PROPORTIONAL * faceWidth;
			faceDetectorMinSize = new Size(minFaceSize, minFaceSize);

			double maxFaceSize = MAX_SIZE_PROPORTIONAL * faceWidth;
			faceDetectorMaxSize = new Size(maxFaceSize, maxFaceSize);

			minGestureMovement = MIN_GESTURE_MOVEMENT_PROPORTIONAL * faceWidth;

			grayMat = new Mat(projHeight, projWidth, CvType.CV_8UC1);
			faceDetector = new CascadeClassifier(Utils.getFilePath("haarcascade_frontalface_alt.xml"));
			faces = new MatOfRect();
			faceRectColor = new Scalar(0, 0, 255);
			initDone = true;
		}

		// This subscribes on every Activate, so Deactivate must unsubscribe each time or frames
		// would be handled twice.
		visionPanelRef.ProcessNewFrameEvent += ProcessNewFrameHandler;
		visionPanelRef.AttachToLocator(VisionPanelLocator);
		visionPanelRef.Activate();
		base.Activate ();
	}

	public override void Deactivate() {
		VisionPanel visionPanelRef = VisionPanel.GetInstance();
		if (visionPanelRef != null) {
			visionPanelRef.ProcessNewFrameEvent -= ProcessNewFrameHandler;
			visionPanelRef.Deactivate();
			visionPanelRef.DetachFromLocator();
		}
		base.Deactivate ();
	}
	
	private void ProcessNewFrameHandler(Mat rgbaMat) {
		Imgproc.cvtColor(rgbaMat, grayMat, Imgproc.COLOR_RGBA2GRAY);
		// Histogram equalisation evens out lighting before the Haar cascade runs, which is
		// sensitive to contrast.
		Imgproc.equalizeHist(grayMat, grayMat);
		
		if (faceDetector != null) {
			faceDetector.detectMultiScale(grayMat, faces, SCALE_FACTOR, MIN_NEIGHBORS, FLAGS, faceDetectorMinSize, faceDetectorMaxSize);
        }

		// Take the first face found.
		OpenCVForUnity.Rect[] faceArray = faces.toArray();

		// detected latest frame
		bool detected = false;
		double faceCenterX = -1;
		double faceCenterY = -1;
		if (faceArray.Length > 0) {
			OpenCVForUnity.Rect firstFace = faceArray[0];
			double x = firstFace.x;
			double y = firstFace.y;
			double width = firstFace.width;
			double height = firstFace.height;
			double xmax = x + width;
			double ymax = y + height;
			Core.rectangle(rgbaMat, new Point(x,y), new Point(xmax, ymax), faceRectColor, 2);

			faceCenterX = x + 0.5 * width;
			faceCenterY = y + 0.5 * height;
			detected = true;
		}


		// Use our SeeFace custom implementation to ignore fast glimpses of faces that can be just momentary false readings.
		SeeFaceState newFaceState;
		// Combining this frame's detection with the previous one gives four states; FaceFound and
		// FaceLost last only one frame each.
		if (detected && seeFace) {
			newFaceState = SeeFaceState.FaceVisible;
		} else if (detected && !seeFace) {
			newFaceState = SeeFaceState.FaceFound;
		} else if (!detected && seeFace) {
			newFaceState = SeeFaceState.FaceLost;
		} else {
			newFaceState = SeeFaceState.NoFaceVisible;
		}

		// A state held over several frames builds up timeInCurrFaceState; any change sets it back
		// to 0.
		if (newFaceState != currFaceState) {
			timeAtFaceStateChange = Time.time;
			timeInCurrFaceState = 0;
		} else {
			timeInCurrFaceState = Time.time - timeAtFaceStateChange;
		}

		seeFace = detected;
		currFaceState = newFaceState;

		// Calculate face direction relative to last frame, only counting movements larger
		// than the minimum gesture movement.
		int faceHorizDirection = 0;
		int faceVertDirection = 0;
		// Direction is only measured when the face was seen in both this frame and the last, so
		// the -1 placeholder centre never counts as movement.
		if (currFaceState == SeeFaceState.FaceVisible) {
			if (faceCenterX > lastFaceCenterX && (faceCenterX - lastFaceCenterX) > minGestureMovement) {
				faceHorizDirection = +1;
			} else if (faceCenterX < lastFaceCenterX && (lastFaceCenterX - faceCenterX) > minGestureMovement) {
				faceHorizDirection = -1;
			}

			if (faceCenterY > lastFaceCenterY && (faceCenterY - lastFaceCenterY) > minGestureMovement) {
				// y is flipped in unity space, positive is down.
				faceVertDirection = -1;
			} else if (faceCenterY < lastFaceCenterY && (lastFaceCenterY - faceCenterY) > minGestureMovement) {
				faceVertDirection = +1;
			}
		}
		lastFaceCenterX = faceCenterX;
		lastFaceCenterY = faceCenterY;
		
		// Look for head gestures, maybe just pass in current direction, and current time.
		HeadGesture currGesture = CheckGesture(faceHorizDirection, faceVertDirection);

		// Check state and act accordingly.
		if (!alreadySaidISawYou && currFaceState == SeeFaceState.FaceVisible && timeInCurrFaceState > BETWEEN_GESTURE_TIMEOUT) {
			// With response codes on, the action waits until the robot is idle; it is retried on
			// later frames, not queued.
			if (useResponseCode && !MobBob.GetInstance().CommandInProgress || !useResponseCode) {
				// Setting this also blocks gesture detection for the next second, so the
				// greeting's own movement isn't read as a nod.
				gestureRecognizedTime = Time.time;
            	SayRandomLine(foundYouLines);
				MobBob.GetInstance().Wobble(1);
				alreadySaidISawYou = true;
			}
		} else if (alreadySaidISawYou && currFaceState == SeeFaceState.NoFaceVisible && timeInCurrFaceState > BETWEEN_GESTURE_TIMEOUT) {
			if (useResponseCode && !MobBob.GetInstance().CommandInProgress || !useResponseCode) {
				gestureRecognizedTime = Time.time;
            	SayRandomLine(lostYouLines);
				MobBob.GetInstance().ShakeLegs(1);
				alreadySaidISawYou = false;
			}
		} else if (currGesture == HeadGesture.Nod) {
			if (useResponseCode && !MobBob.GetInstance().CommandInProgress || !useResponseCode) {
            	SayRandomLine(nodLines);
				MobBob.GetInstance().Bounce(2);
			}
		} else if (currGesture == HeadGesture.Shake) {
			if (useResponseCode && !MobBob.GetInstance().CommandInProgress || !useResponseCode) {
            	SayRandomLine(shakeLines);
				MobBob.GetInstance().Shake(2);
			}
		}
    }
	
	private void SayRandomLine(string[] lines) {
		int len = lines.Length;
		// The int overload of Random.Range excludes the max, so any index from 0 to len-1 is
		// valid; an empty array would throw.
		int rand = UnityEngine.Random.Range(0, len);
		MobBobMainRef.SayText(lines[rand]);
	}

	private HeadGesture CheckGesture(int faceHorizDirection, int faceVertDirection) {
		bool foundVertGesture = false;
		bool foundHorizGesture = false;

		float currTime = Time.time;

		// No gesture is recognised within one second of the last one, which keeps the robot's
		// reaction from starting another.
		if (currTime < gestureRecognizedTime + BETWEEN_GESTURE_TIMEOUT) {
			return HeadGesture.None;
		}

		if (faceHorizDirection != 0 && faceHorizDirection != lastFaceHorizDirection) {
			// Use timeout and reset this if too much time has passed since
			// last major change. Need to follow x and y separately now.
			if (currTime - horizGestureStartTime > GESTURE_TIMEOUT) {
				numHorizFaceChanges = 0;
				horizGestureStartTime = currTime;
			}

			numHorizFaceChanges++;
			lastFaceHorizDirection = faceHorizDirection;

			if (numHorizFaceChanges >= GESTURE_COUNT_NEEDED) {
				foundHorizGesture = true;
				numHorizFaceChanges = 0;
			}
		}

		if (faceVertDirection != 0 && faceVertDirection != lastFaceVertDirection) {
			// Use timeout and reset this if too much time has passed since
			// last major change. Need to follow x and y separately now.
			if (currTime - vertGestureStartTime > GESTURE_TIMEOUT) {
				numVertFaceChanges = 0;
				vertGestureStartTime = currTime;
			}

			numVertFaceChanges++;
			lastFaceVertDirection = faceVertDirection;

			if (numVertFaceChanges >= GESTURE_COUNT_NEEDED) {
				foundVertGesture = true;
				numVertFaceChanges = 0;
			}
		}

		// When nodding and shaking finish on the same frame, neither is reported; both counters
		// have already been reset.
		if (foundVertGesture && foundHorizGesture) {
			Debug.Log("Gesture - Ambiguous.");
			return HeadGesture.None;
		}

		if (foundVertGesture) {
			gestureRecognizedTime = currTime;
			Debug.Log ("Gesture - Nod.");
			return HeadGesture.Nod;
		}

		if (foundHorizGesture) {
			gestureRecognizedTime = currTime;
			Debug.Log ("Gesture - Shake.");
			return HeadGesture.Shake;
		}

		return HeadGesture.None;
	}
}
