// Stand-in for OpenCVForUnity's Utils: data file paths, and copying pixels between the engine's
// textures (bottom row first) and Mats (top row first), so a Mat holds the image upright as stored.
using System.Runtime.InteropServices;
using UnityEngine;
using Cv = OpenCvSharp;

namespace OpenCVForUnity
{
    public static class Utils
    {
        /// <summary>The Haar cascades come from the system's OpenCV data (Debian opencv-data).</summary>
        public static string getFilePath(string filepath)
        {
            return "/usr/share/opencv4/haarcascades/" + filepath;
        }

        /// <summary>Copies the camera's current frame into mat, an 8-bit RGBA Mat of the camera's size.</summary>
        public static void webCamTextureToMat(WebCamTexture webCamTexture, Mat mat, Color32[] colors)
        {
            webCamTexture.GetPixels32(colors);
            int w = webCamTexture.width;
            int h = webCamTexture.height;
            byte[] bytes = new byte[w * h * 4];
            for (int row = 0; row < h; row++)
            {
                for (int col = 0; col < w; col++)
                {
                    Color32 c = colors[(h - 1 - row) * w + col];
                    int i = (row * w + col) * 4;
                    bytes[i] = c.r;
                    bytes[i + 1] = c.g;
                    bytes[i + 2] = c.b;
                    bytes[i + 3] = c.a;
                }
            }
            Marshal.Copy(bytes, 0, mat.m.Data, bytes.Length);
        }

        /// <summary>Copies an 8-bit Mat with 1, 3 (RGB) or 4 (RGBA) channels into the texture.</summary>
        public static void matToTexture2D(Mat mat, Texture2D texture2D, Color32[] colors)
        {
            Cv.Mat rgba = new Cv.Mat();
            if (mat.m.Channels() == 1)
            {
                Cv.Cv2.CvtColor(mat.m, rgba, Cv.ColorConversionCodes.GRAY2RGBA);
            }
            else if (mat.m.Channels() == 3)
            {
                Cv.Cv2.CvtColor(mat.m, rgba, Cv.ColorConversionCodes.RGB2RGBA);
            }
            else
            {
                mat.m.CopyTo(rgba);
            }

            int w = rgba.Cols;
            int h = rgba.Rows;
            byte[] bytes = new byte[w * h * 4];
            Marshal.Copy(rgba.Data, bytes, 0, bytes.Length);
            rgba.Dispose();
            for (int row = 0; row < h; row++)
            {
                for (int col = 0; col < w; col++)
                {
                    int i = (row * w + col) * 4;
                    colors[(h - 1 - row) * w + col] = new Color32(bytes[i], bytes[i + 1], bytes[i + 2], bytes[i + 3]);
                }
            }
            texture2D.SetPixels32(colors);
            texture2D.Apply();
        }
    }
}
