// Stand-in for the phone's front camera (a device), Unity's WebCamTexture and WebCamDevice. While
// playing it delivers one frame per engine frame at the requested size: the image file named by
// Source, or the images of the folder named by Source in name order, one per frame, looping. Every
// image is resized to the frame size; frames are black while Source is not set.
using System;
using System.IO;
using Cv = OpenCvSharp;

namespace UnityEngine
{
    public struct WebCamDevice
    {
        public string name { get; internal set; }

        public bool isFrontFacing { get; internal set; }
    }

    public class WebCamTexture : Texture
    {
        /// <summary>An image file or a folder of images; null for black frames. Set by the start's `camera PATH`.</summary>
        public static string Source;

        public static WebCamDevice[] devices
        {
            get { return new WebCamDevice[] { new WebCamDevice { name = "Front Camera", isFrontFacing = true } }; }
        }

        public float requestedFPS { get; set; }

        private bool playing;
        private int lastFrameCount = -1;
        private string lastSource;
        private int folderIndex;
        private string framePath;
        /// <summary>The current frame, RGBA, top row first.</summary>
        private Cv.Mat frame;

        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS)
        {
            name = deviceName;
            width = requestedWidth;
            height = requestedHeight;
            this.requestedFPS = requestedFPS;
            frame = Black();
        }

        /// <summary>The default camera.</summary>
        public WebCamTexture(int requestedWidth, int requestedHeight, int requestedFPS)
            : this(devices[0].name, requestedWidth, requestedHeight, requestedFPS)
        {
        }

        /// <summary>True through every engine frame while playing; the frame's image is taken on the first ask.</summary>
        public bool didUpdateThisFrame
        {
            get
            {
                if (!playing)
                    return false;
                if (Time.frameCount != lastFrameCount)
                {
                    lastFrameCount = Time.frameCount;
                    NextFrame();
                }
                return true;
            }
        }

        public void Play()
        {
            playing = true;
        }

        public void Stop()
        {
            playing = false;
        }

        /// <summary>Pixels bottom row first, as the engine stores them.</summary>
        public Color32[] GetPixels32(Color32[] colors = null)
        {
            if (colors == null)
                colors = new Color32[width * height];
            byte[] bytes = new byte[width * height * 4];
            System.Runtime.InteropServices.Marshal.Copy(frame.Data, bytes, 0, bytes.Length);
            for (int row = 0; row < height; row++)
            {
                for (int col = 0; col < width; col++)
                {
                    int i = (row * width + col) * 4;
                    colors[(height - 1 - row) * width + col] = new Color32(bytes[i], bytes[i + 1], bytes[i + 2], bytes[i + 3]);
                }
            }
            return colors;
        }

        /// <summary>A folder starts again at its first image whenever Source changes.</summary>
        private void NextFrame()
        {
            string path = Source;
            if (path != lastSource)
            {
                lastSource = path;
                folderIndex = 0;
            }
            if (path != null && Directory.Exists(path))
            {
                string[] files = Directory.GetFiles(path);
                Array.Sort(files, StringComparer.Ordinal);
                path = files.Length > 0 ? files[folderIndex++ % files.Length] : null;
            }
            if (path == framePath)
                return;

            framePath = path;
            Cv.Mat image = path == null ? new Cv.Mat() : Cv.Cv2.ImRead(path);
            if (image.Empty())
            {
                frame = Black();
                return;
            }
            Cv.Cv2.Resize(image, image, new Cv.Size(width, height));
            frame = new Cv.Mat();
            Cv.Cv2.CvtColor(image, frame, Cv.ColorConversionCodes.BGR2RGBA);
        }

        private Cv.Mat Black()
        {
            return new Cv.Mat(height, width, Cv.MatType.CV_8UC4, new Cv.Scalar(0, 0, 0, 255));
        }
    }
}
