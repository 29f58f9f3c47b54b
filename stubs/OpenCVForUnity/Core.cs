// Stand-in for OpenCVForUnity's Core and Imgproc functions: each hands the work to OpenCvSharp.
// The constants have OpenCV's values.
using Cv = OpenCvSharp;

namespace OpenCVForUnity
{
    public static class Core
    {
        /// <summary>flipCode 0 flips upside down, 1 left to right, -1 both.</summary>
        public static void flip(Mat src, Mat dst, int flipCode)
        {
            Cv.Cv2.Flip(src.m, dst.m, (Cv.FlipMode)flipCode);
        }

        public static void transpose(Mat src, Mat dst)
        {
            Cv.Cv2.Transpose(src.m, dst.m);
        }

        public static void inRange(Mat src, Scalar lowerb, Scalar upperb, Mat dst)
        {
            Cv.Cv2.InRange(src.m, lowerb.s, upperb.s, dst.m);
        }

        public static void rectangle(Mat img, Point pt1, Point pt2, Scalar color, int thickness)
        {
            Cv.Cv2.Rectangle(img.m, pt1.ToCv(), pt2.ToCv(), color.s, thickness);
        }

        public static void circle(Mat img, Point center, int radius, Scalar color, int thickness)
        {
            Cv.Cv2.Circle(img.m, center.ToCv(), radius, color.s, thickness);
        }
    }

    public static class Imgproc
    {
        public const int COLOR_GRAY2RGB = 8;
        public const int COLOR_RGBA2GRAY = 11;
        public const int COLOR_BGR2HSV = 40;
        public const int MORPH_ELLIPSE = 2;

        public static void cvtColor(Mat src, Mat dst, int code)
        {
            Cv.Cv2.CvtColor(src.m, dst.m, (Cv.ColorConversionCodes)code);
        }

        public static void equalizeHist(Mat src, Mat dst)
        {
            Cv.Cv2.EqualizeHist(src.m, dst.m);
        }

        public static void erode(Mat src, Mat dst, Mat kernel)
        {
            Cv.Cv2.Erode(src.m, dst.m, kernel.m);
        }

        public static void dilate(Mat src, Mat dst, Mat kernel)
        {
            Cv.Cv2.Dilate(src.m, dst.m, kernel.m);
        }

        public static Mat getStructuringElement(int shape, Size ksize)
        {
            return new Mat(Cv.Cv2.GetStructuringElement((Cv.MorphShapes)shape, ksize.ToCv()));
        }
    }
}
