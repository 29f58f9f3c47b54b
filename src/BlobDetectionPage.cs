using UnityEngine;
using UnityEngine.UI;
using OpenCVForUnity;

/// <summary>
/// Finds the largest blob of the chosen hue in each camera frame and steers the robot toward it
/// while tracking is on.
/// </summary>
public class BlobDetectionPage : MenuPage
{
	private const float MIN_HUE = 0.0f;
	private const float DEFAULT_HUE = 130.0f;
	/// <summary>
	/// OpenCV 8-bit hue runs from 0 to 179, so slider and saved values are clamped to that range.
	/// </summary>
	private const float MAX_HUE = 179.0f;

	private const string START_TEXT = "Start";
	private const string STOP_TEXT = "Stop"; 

	enum Direction
	{
		Forward,
		Backward,
		Left,
		Right
	}
	
	public Transform VisionPanelLocator;
	public Toggle DetectionViewToggle;
	public Slider HueSlider;
	public Image StartStopButtonImage;
	public Text StartStopButtonText;

	Color START_COLOR = Color.green;
	Color STOP_COLOR = Color.red;

	private Mat grayMat;
	private Mat hsvMat;
	private FeatureDetector blobDetector;
	private MatOfKeyPoint blobs = new MatOfKeyPoint();
	private Scalar blobCircleColor;

	/// <summary>
	/// Mats and the detector are made once, on the first Activate after VisionPanel is ready; they
	/// are sized to the camera frame at that time.
	/// </summary>
	private bool initDone = false;

    // The most recent time of when a blob was detected.
    private float blobDetectedTime;
    // The most recent blob's size as a percentage of what should fit on the screen.
    private float blobSizePercentage;
    // The most recent blob's x center as a percentage of the width of the screen...
    // where 1 means the right edge of the frame.
    // and -1 means the left edge of the frame.
    private float blobXPercentage;
    // The most recent blob's y center as a percentage of the height of the screen...
    // where 1 means the top edge of the frame.
    // and -1 means the bottom edge of the frame.
    private float blobYPercentage;

	private MobBobMain MobBobMainRef;

	private bool trackingActive = false;

	Direction lastDirection;
	int oscillationCount;
	bool oscillating = false;

    bool lostBall = false;

	private bool stoppedAtBall = true;

	// Use this for initialization
	void Start ()
	{
		MobBobMainRef = FindObjectOfType<MobBobMain>();

	}

	public override void Activate()
	{
		VisionPanel visionPanel = VisionPanel.GetInstance();

		//
		// Can't use Activate() and OpenCV functions until the VisionPanel has initialized it's camera.
		// InitDone will get set to true when the panel has initialized.
		//
		if (false == initDone)
		{
			// Returns before subscribing, so the page shows nothing until Activate is called again
			// after the camera is ready.
			if (false == visionPanel.InitDone)
			{
				Debug.LogWarning(this + " - Activate() - Trying to use VisionPanel before it's finished it's init. Abort Activate.");
				return;
			}

			int mat_width = visionPanel.MatWidth;
			int mat_height = visionPanel.MatHeight;

			grayMat = new Mat(mat_height, mat_width, CvType.CV_8UC1);
			hsvMat = new Mat(mat_height, mat_width, CvType.CV_8UC4);	

			blobCircleColor = new Scalar(255,0,0);

			InitBlobDetector();

			blobs = new MatOfKeyPoint();

			initDone = true;
		}

		float newHue = PlayerPrefs.GetFloat(AppSettings.BlobDetectionHue, DEFAULT_HUE);
		newHue = Mathf.Clamp(newHue, MIN_HUE, MAX_HUE);
		HueSlider.value = newHue;
		
		// Tracking always starts off when the page opens; the user must press Start.
		trackingActive = false;

		UpdateStartStopButton();

		// Deactivate unsubscribes, so each Activate has to be followed by one Deactivate or frames
		// get handled twice.
		visionPanel.ProcessNewFrameEvent += ProcessNewFrameHandler;

		visionPanel.AttachToLocator(VisionPanelLocator.transform, 450f, 600f);

		visionPanel.Activate();

		base.Activate();
	}

	/// <summary>
	/// The detector takes its parameters only from a file, so they are written to a temporary YAML
	/// file, read, and then deleted.
	/// </summary>
	private void InitBlobDetector() 
	{
		blobDetector = FeatureDetector.create(FeatureDetector.SIMPLEBLOB);

		if (blobDetector == null)
		{
			Debug.LogError("Unble to create blob detector");
			return;
		}

		// Keeps only bright blobs (blobColor 255) of at least 400 pixels with circularity 0.4 or
		// more, to match the white areas of the hue mask.
		string parameters = "%YAML:1.0\nthresholdStep: 8.0\nminThreshold: 150.0\nmaxThreshold: 255.0\nminRepeatability: 2\nminDistBetweenBlobs: 10.0\nfilterByColor: True\nblobColor: 255\nfilterByArea: True\nminArea: 400.0\nmaxArea: 1000000.0\nfilterByCircularity: True\nminCircularity: 0.4\nmaxCircularity: 3.4028234663852886e+38\nfilterByInertia: False\nminInertiaRatio: 0.1\nmaxInertiaRatio: 3.4028234663852886e+38\nfilterByConvexity: False\nminConvexity: 0.87\nmaxConvexity: 3.4028234663852886e+38\n";

		string detectorParamsFilePath = Application.persistentDataPath + "/blobDetectorParams.yaml";

		System.IO.File.WriteAllText(detectorParamsFilePath, parameters);
		
		if (System.IO.File.Exists(detectorParamsFilePath) == false)
		{
			Debug.LogError("Unable to write blob detector's parameters to " + detectorParamsFilePath);
			// Removes only this component, so a write failure stops the page instead of leaving a
			// detector without parameters.
			Destroy(this);
			return;
		}

		blobDetector.read(detectorParamsFilePath);

		System.IO.File.Delete(detectorParamsFilePath);

	}

	public override void Deactivate()
	{
		VisionPanel visionPanel = VisionPanel.GetInstance();

		if (visionPanel != null)
		{
			visionPanel.ProcessNewFrameEvent -= ProcessNewFrameHandler;

			visionPanel.Deactivate();

			visionPanel.DetachFromLocator();
		}

		base.Deactivate();
	}

	void ProcessNewFrameHandler(Mat rgbaMat)
	{
		float hue = HueSlider.value;

		// The band is hue ±10, cut off at the ends; a hue of 5 gives 0 to 15 and does not wrap
		// round to the red end.
		float hueMin = Mathf.Clamp( (hue - 10.0f), MIN_HUE, MAX_HUE);
		float hueMax = Mathf.Clamp( (hue + 10.0f), MIN_HUE, MAX_HUE);

		double minSat = 10.0;
		double maxSat = 255.0;
		
		double minVal = 60.0;
		double maxVal = 255.0;
		
		Scalar hsvMin = new Scalar(hueMin, minSat, minVal);
		Scalar hsvMax = new Scalar(hueMax, maxSat, maxVal);
		
		// Converts with BGR order although the frame is RGBA, so the slider hue does not match the
		// standard RGB hue.
		Imgproc.cvtColor(rgbaMat, hsvMat, Imgproc.COLOR_BGR2HSV);
		
		Core.inRange(hsvMat, hsvMin, hsvMax, grayMat);


		Size size5X5 = new Size(5,5);
		
		// Erode then dilate removes specks; the second dilate then erode fills small holes inside
		// the ball.
		Imgproc.erode(grayMat, grayMat, Imgproc.getStructuringElement(Imgproc.MORPH_ELLIPSE, size5X5));
		
		Imgproc.dilate(grayMat, grayMat, Imgproc.getStructuringElement(Imgproc.MORPH_ELLIPSE, size5X5));
		Imgproc.dilate(grayMat, grayMat, Imgproc.getStructuringElement(Imgproc.MORPH_ELLIPSE, size5X5));
		
		Imgproc.erode(grayMat, grayMat, Imgproc.getStructuringElement(Imgproc.MORPH_ELLIPSE, size5X5));
		
		blobDetector.detect(grayMat, blobs);
		
		if (DetectionViewToggle.isOn == true) 
		{
			// Replaces the camera image with the mask, so the user can tune the hue; the circle
			// below is then drawn on the mask.
			Imgproc.cvtColor(grayMat, rgbaMat, Imgproc.COLOR_GRAY2RGB);
		}

        KeyPoint[] keypoint_array = blobs.toArray();
        int keypoint_count = keypoint_array.Length;

        int bestIndex = -1;
        float bestSize = -1;
        Point bestPoint = null;

        for (int i = 0; i < keypoint_count; i++)
        {
            KeyPoint keypoint = keypoint_array[i];
            float size = keypoint.size;

            // Only the largest keypoint is used; if none is found the blob values stay as they
            // were and only the detection time ages.
            if (size > bestSize)
            {
                bestIndex = i;
                bestSize = size;
                bestPoint = keypoint.pt;
            }
        }

        // We have found something
        if (bestIndex != -1)
        {
            VisionPanel vision_panel = VisionPanel.GetInstance();

            int mat_width = vision_panel.MatWidth;
            int mat_height = vision_panel.MatHeight;

            // Figure out the square size. The smaller of the two dimensions.
            int squaresize = (mat_width < mat_height ? mat_width : mat_height);

            // Record the time when we saw the blob so that we know when we've lost sight of it
            blobDetectedTime = Time.time;

            //
            // Calulate the various numbers we want to know about the blob...
            //

            // blobSize should be...
            // 0.0 - ball is same size as the shortest dimension of the vide feed or larger (too close to the feed for us to care).
            // 1.0 - ball is half the height of the shortest dimension of the video feed.
            // 2.0 - ball is so small that we can't detect it.
            blobSizePercentage = 2.0f * bestSize / squaresize;

            // Figure out where the center of the video feed is
            float vid_center_x = 0.5f * mat_width;
            float vid_center_y = 0.5f * mat_height;

            // blobXPercentage should be...
            // -1.0 - we see the ball at the left edge of the video feed.
            // 0.0 - the ball is at the center of the video feed.
            // 1.0 - we see the ball at the right edge of the video feed.
            blobXPercentage = ( (float)bestPoint.x - vid_center_x ) / (vid_center_x - bestSize);

            // blobYPercentage should be...
            // -1.0 - we see the ball at the bottom edge of the video feed.
            // 0.0 - the ball is at the center of the video feed.
            // 1.0 - we see the ball at the top edge of the video feed.
            blobYPercentage = ( (float)bestPoint.y - vid_center_y ) / (vid_center_y - bestSize);

            //
            // Draw a circle around the blob in the video feed...
            //

            Core.circle(rgbaMat, bestPoint, (int)bestSize, blobCircleColor, 5);

        }

	}

	/// <summary>
	/// Sends at most one move per frame, and only while the robot is not running a command, so
	/// moves are paced by the robot's replies.
	/// </summary>
	void Update () 
	{
		//
		// If we're not tracking the blob, or if we are but the MobBob is busy...
		//
		if ((false == trackingActive) || 
            (true == MobBob.GetInstance().CommandInProgress))
        {
			return;
        }

        // If we haven't seen the ball for a few seconds...
        if ((Time.time - blobDetectedTime) > 3.0f)
        {
            stoppedAtBall = false;

            // tell the user we've lost the ball
            if (false == lostBall)
            {
                MobBobMainRef.SayText("Umm. I haven't seen the ball for a while.");

                lostBall = true;
            }

            // don't do anything
            return;
        }
        else
        {
            lostBall = false;
        }

		//
		// If our blob looks 3/4 or larger then the screen
		// then we assume we are at the ball.
		//
		if (blobSizePercentage > 0.75f ) 
		{
			// force the MobBob into position
			if (false == stoppedAtBall)
			{
				MobBobMainRef.SayText("I think that's close enough.");

				// A single step back when it first stops, after which it stays put until the blob
				// shrinks.
				MobBob.GetInstance().Backward(1);

				stoppedAtBall = true;
			}
		}
		else
		{
			if (true == stoppedAtBall)
			{
				if (blobSizePercentage < 0.5f)
				{
					MobBobMainRef.SayText("OK. Here I come!");

					stoppedAtBall = false;

					oscillationCount = 0;

				}
			}

			if (false == stoppedAtBall)
			{
				//
				// Finaly, we should be in tracking mode
				// which means we've set another command
				// to the MobBob and are waiting for it to
				// respond.
				//
				if (true == oscillating)
				{
					oscillating = false;

					oscillationCount = 0;

					MobBobMove(Direction.Forward);
				}
				else if (blobSizePercentage < 0.3f)
				{
					//
					// It's still a small blob
					// so lets move into its general direction.
					//
					if (blobXPercentage < -0.65f)
					{
						MobBobMove(Direction.Right);
					}
					else if (blobXPercentage > 0.65f)
					{
						MobBobMove(Direction.Left);
					}
					else
					{
						MobBobMove(Direction.Forward);
					}
				}
				else if (blobSizePercentage < 0.4f)
				{
					//
					// Don't just key on the size of the ball
					// start to adjust our direction a little
					// finer as we get closer.
					//
					if (blobXPercentage < -0.8f)
					{
						MobBobMove(Direction.Right);
					}
					else if (blobXPercentage > 0.8f)
					{
						MobBobMove(Direction.Left);
					}
					else
					{
						MobBobMove(Direction.Forward);
					}
				}
				else if (blobSizePercentage < 0.6f)
				{
					//
					// As we get closer and closer, our steering
					// becomes even more accurate and finer.
					//
					if (blobXPercentage < -0.9f)
					{
						MobBobMove(Direction.Right);
					}
					else if (blobXPercentage > 0.9f)
					{
						MobBobMove(Direction.Left);
					}
					else
					{
						MobBobMove(Direction.Forward);
					}
				}
				else
				{
					//
					// We're very close now, only steer
					// when the ball is at the edge.
					//
					if (blobXPercentage < -1.0f)
					{
						MobBobMove(Direction.Right);
					}
					else if (blobXPercentage > 1.0f)
					{
						MobBobMove(Direction.Left);
					}
					else
					{
						MobBobMove(Direction.Forward);
					}
				}
			}
		}
	}

	private void MobBobMove(Direction moveDirection)
	{
		if (moveDirection == Direction.Forward)
		{
			MobBob.GetInstance().Forward(1);

			lastDirection = Direction.Forward;

		}
		else if (moveDirection == Direction.Backward)
		{
			MobBob.GetInstance().Backward(1);

			lastDirection = Direction.Backward;
		}
		else if (moveDirection == Direction.Left)
		{
			// Only a direct left/right reversal counts as an oscillation; a forward step in
			// between does not reset the count.
			if (lastDirection == Direction.Right)
			{
				oscillationCount++;
			}

			MobBob.GetInstance().Left(1);

			lastDirection = Direction.Left;
		}
		else if (moveDirection == Direction.Right)
		{
			if (lastDirection == Direction.Left)
			{
				oscillationCount++;
			}

			MobBob.GetInstance().Right(1);

			lastDirection = Direction.Right;
		}

		if (oscillationCount > 4)
		{
			oscillating = true;
		}
	}

	public void HandleSaveHueButtonClicked()
	{
		PlayerPrefs.SetFloat(AppSettings.BlobDetectionHue, HueSlider.value);
		PlayerPrefs.Save();
	}

	private void UpdateStartStopButton()
	{
		if (false == trackingActive)
		{
			StartStopButtonImage.color = START_COLOR;
			StartStopButtonText.text= START_TEXT;
		}
		else
		{
			StartStopButtonImage.color = STOP_COLOR;
			StartStopButtonText.text= STOP_TEXT;
		}
	}

	
	public void HandleStartStopButtonClicked()
	{
		trackingActive = !trackingActive;

		UpdateStartStopButton();
	}

	/// <summary>
	/// Needs a non-empty array, since Random.Range(0, 0) returns 0 and the index then fails.
	/// </summary>
	private void SayRandomLine(string[] lines)
	{
		int randomNumberCount = lines.Length;
		int randomNumber = Random.Range(0, randomNumberCount);

		MobBobMainRef.SayText(lines[randomNumber]);
	}
}
