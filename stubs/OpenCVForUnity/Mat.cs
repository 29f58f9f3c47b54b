// Stand-in for OpenCVForUnity's Mat and small value types (CvType, Size, Scalar, Point, Rect,
// KeyPoint, MatOfRect, MatOfKeyPoint): a thin layer over OpenCvSharp. A Mat holds an OpenCvSharp
// Mat, so OpenCV can write into it and reallocate it, as it does for output images.
using System;
using Cv = OpenCvSharp;

namespace OpenCVForUnity
{
    public static class CvType
    {
        public const int CV_8UC1 = 0;
        public const int CV_8UC4 = 24;
    }

    public class Mat
    {
        internal readonly Cv.Mat m;

        public Mat(int rows, int cols, int type)
        {
            m = new Cv.Mat(rows, cols, (Cv.MatType)type);
        }

        internal Mat(Cv.Mat m)
        {
            this.m = m;
        }

        /// <summary>The transposed image, as a new Mat.</summary>
        public Mat t()
        {
            Cv.Mat transposed = new Cv.Mat();
            Cv.Cv2.Transpose(m, transposed);
            return new Mat(transposed);
        }
    }

    public class Size
    {
        public double width;
        public double height;

        public Size(double width, double height)
        {
            this.width = width;
            this.height = height;
        }

        internal Cv.Size ToCv()
        {
            return new Cv.Size((int)width, (int)height);
        }
    }

    public class Scalar
    {
        internal readonly Cv.Scalar s;

        public Scalar(double v0, double v1, double v2)
        {
            s = new Cv.Scalar(v0, v1, v2);
        }
    }

    public class Point
    {
        public double x;
        public double y;

        public Point(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        internal Cv.Point ToCv()
        {
            return new Cv.Point((int)x, (int)y);
        }
    }

    public class Rect
    {
        public int x;
        public int y;
        public int width;
        public int height;

        public Rect(int x, int y, int width, int height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public class KeyPoint
    {
        public Point pt;
        /// <summary>Diameter of the blob in pixels.</summary>
        public float size;

        public KeyPoint(Point pt, float size)
        {
            this.pt = pt;
            this.size = size;
        }
    }

    /// <summary>The rectangles found by CascadeClassifier.detectMultiScale.</summary>
    public class MatOfRect
    {
        internal Rect[] rects = new Rect[0];

        public Rect[] toArray()
        {
            return rects;
        }
    }

    /// <summary>The keypoints found by FeatureDetector.detect.</summary>
    public class MatOfKeyPoint
    {
        internal KeyPoint[] keyPoints = new KeyPoint[0];

        public KeyPoint[] toArray()
        {
            return keyPoints;
        }
    }
}
