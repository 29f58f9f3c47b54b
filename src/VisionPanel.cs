using UnityEngine;
using System.Collections;
using OpenCVForUnity;


#if UNITY_5_3
using UnityEngine.SceneManagement;
#endif

public delegate void ProcessNewFrame(Mat frame);

[RequireComponent (typeof(FpsMonitor))]
public class VisionPanel : MonoBehaviour
{
    private static VisionPanel instance = null;

    // Event for main scripts to subscribe to.
    public event ProcessNewFrame ProcessNewFrameEvent;

    public float VisionPanelWidth;
    public float VisionPanelHeight;

    private WebCamTexture webCamTexture;
    private Color32[] colors;
    private Mat webcamMat;
    private Mat rgbaMat;

    private Texture2D texture;

    private bool initDone;
    private bool isActivated;

    private bool  mirrorView     = true;
    [SerializeField]
    private bool  isFront        = true;   // Hardcoded to use FrontCamera.

    [SerializeField]
    private int   cameraOrientation    = 90;
    [SerializeField]
    private int   width          = 320;
    [SerializeField]
    private int   height         = 240;

    private int matWidth  = -1;
    private int matHeight = -1;

    public static VisionPanel GetInstance()
    {
        if (instance == null)
        {
            Debug.LogError("VisionPanel.GetInstance(): No instance of VisionPanel object is in the scene. A GameObject with VisionPanel needs to be placed in the first scene.");
        }
			
		return instance;
    }

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    protected virtual void OnDestroy()
    {
        if (instance != null && instance == this)
            instance = null;
    }

    // Use this for initialization
    void Start()
    {

        // set camera.
        bool found_camera = false;
        for (int cameraIndex = 0, cameraCount = WebCamTexture.devices.Length; !found_camera && cameraIndex < cameraCount; cameraIndex++)
        {
            if (WebCamTexture.devices[cameraIndex].isFrontFacing == isFront)
            {
                Debug.Log(cameraIndex + " name " + WebCamTexture.devices[cameraIndex].name + " isFrontFacing " + WebCamTexture.devices[cameraIndex].isFrontFacing);
                webCamTexture = new WebCamTexture(WebCamTexture.devices[cameraIndex].name, width, height, 30);

                if (PlayerPrefs.GetString(AppSettings.FlipCameraSetting, "false") == "true")
                {
                    cameraOrientation = 90;
                }
                else
                {
                    cameraOrientation = 270;
                }

                found_camera = true;
            }
        }
        if (!found_camera)
        {
            webCamTexture = new WebCamTexture(width, height, 30);
        }

        Debug.Log("width " + webCamTexture.width + " height " + webCamTexture.height + " fps " + webCamTexture.requestedFPS);
        webCamTexture.Play();

        StartCoroutine(init());
    }

    private IEnumerator init()
    {
        while (true)
        {
            if (webCamTexture.didUpdateThisFrame)
            {
                Debug.Log("width " + webCamTexture.width + " height " + webCamTexture.height + " fps " + webCamTexture.requestedFPS);
                colors = new Color32[webCamTexture.width * webCamTexture.height];
                webcamMat = new Mat(webCamTexture.height, webCamTexture.width, CvType.CV_8UC4);

                if (cameraOrientation == 90 || cameraOrientation == 270)
                {
                    matWidth = webCamTexture.height;
                    matHeight = webCamTexture.width; 
                }
				else
				{
					matWidth = webCamTexture.width;
                    matHeight = webCamTexture.height;  
				}
				rgbaMat = new Mat(matHeight, matWidth, CvType.CV_8UC4);
                texture = new Texture2D(matWidth, matHeight, TextureFormat.RGBA32, false);
                gameObject.transform.eulerAngles = new Vector3(0, 0, 0);

                if (VisionPanelWidth != 0 || VisionPanelHeight != 0)
                {
                    gameObject.transform.localScale = new Vector3(VisionPanelWidth, VisionPanelHeight, 1);
                }

                gameObject.GetComponent<Renderer>().material.mainTexture = texture;

                initDone = true;
                Debug.Log("InitDone: " + initDone);

                if (!isActivated)
                {
                    Deactivate();
                }

                break;
            }
            else
            {
                yield return 0;
            }
        }
    }

    public bool InitDone
    {
        get { return initDone; }
    }

    public int MatWidth
    {
        get { return matWidth; }
    }

    public int MatHeight
    {
        get { return matHeight; }
    }

    // Update is called once per frame
    void Update()
    {
        if (!initDone)
            return;

        if (webCamTexture.didUpdateThisFrame)
        {
            Utils.webCamTextureToMat(webCamTexture, webcamMat, colors);
            
            if (cameraOrientation == 270)
            {
                if (!mirrorView)
                {
                    Core.flip(webcamMat.t(), rgbaMat, 0);
                }
                else
                {
                    Core.flip(webcamMat.t(), rgbaMat, -1);
                }
            }
            else if (cameraOrientation == 180)
            {
                if (!mirrorView)
                {
                    Core.flip(webcamMat, rgbaMat, -1);
                }
                else
                {
                    Core.flip(webcamMat, rgbaMat, 0);
                }
            }
            else if (cameraOrientation == 90)
            {
                if (!mirrorView)
                {
                    Core.flip(webcamMat.t(), rgbaMat, 1);
                }
                else
                {
                    Core.transpose(webcamMat, rgbaMat);
                }
            }
            else if (cameraOrientation == 0)
            {
                if (!mirrorView)
                {
                    rgbaMat = webcamMat;
                }
                else
                {
                    Core.flip(webcamMat, rgbaMat, 1);
                }
            }

            if (ProcessNewFrameEvent != null)
            {
                ProcessNewFrameEvent(rgbaMat);
            }

            // Convert the OpenCVForUnity img back to unity Texture.
            Utils.matToTexture2D(rgbaMat, texture, colors);
        }
    }

    // Exists so main game scene can no longer activate the VisionPanel to do it's own setup. 
    public void AttachToLocator(Transform locator, float customPanelWidth = -1.0f, float customPanelHeight = -1.0f)
    {
        gameObject.transform.parent = locator;
        gameObject.transform.localPosition = Vector3.zero;

        if (customPanelWidth > 0 && customPanelHeight > 0)
        {
            gameObject.transform.localScale = new Vector3(customPanelWidth, customPanelHeight, 1);
        }
        else if (VisionPanelWidth > 0 && VisionPanelHeight > 0)
        {
            gameObject.transform.localScale = new Vector3(VisionPanelWidth, VisionPanelHeight, 1);
        }
    }

    public void DetachFromLocator()
    {
        gameObject.transform.parent = null;

        if (VisionPanelWidth != 0 && VisionPanelHeight != 0)
        {
            gameObject.transform.localScale = new Vector3(VisionPanelWidth, VisionPanelHeight, 1);
        }
    }

    public void Activate()
    {
        isActivated = true;
        gameObject.SetActive(true);
    }

    public void Deactivate()
    {
        isActivated = false;
        if (initDone)
        {
            gameObject.SetActive(false);
        }
    }

    void OnEnable()
    {
        if(initDone && isActivated)
            webCamTexture.Play();
    }

    void OnDisable()
    {
        if (webCamTexture != null)
        {
            webCamTexture.Stop();
        }
    }
}
