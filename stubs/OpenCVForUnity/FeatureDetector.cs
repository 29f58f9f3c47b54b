// Stand-in for OpenCVForUnity's FeatureDetector, only the simple blob detector: OpenCvSharp's
// SimpleBlobDetector, with its parameters read from a YAML file.
using System;
using Cv = OpenCvSharp;

namespace OpenCVForUnity
{
    public class FeatureDetector
    {
        public const int SIMPLEBLOB = 9;

        private Cv.SimpleBlobDetector detector = Cv.SimpleBlobDetector.Create();

        public static FeatureDetector create(int detectorType)
        {
            // The detectorType argument is ignored, so any value gives a simple blob detector,
            // while OpenCV's FeatureDetector.create makes the kind of detector the type names.
            return new FeatureDetector();
        }

        /// <summary>
        /// Reads the detector's parameters from a file written as `key: value` lines. FileStorage
        /// reads True and False as strings, so the switches are compared as text.
        /// </summary>
        public void read(string fileName)
        {
            using (Cv.FileStorage fs = new Cv.FileStorage(fileName, Cv.FileStorage.Modes.Read))
            {
                Cv.SimpleBlobDetector.Params p = new Cv.SimpleBlobDetector.Params();
                p.ThresholdStep = (float)fs["thresholdStep"];
                p.MinThreshold = (float)fs["minThreshold"];
                p.MaxThreshold = (float)fs["maxThreshold"];
                p.MinRepeatability = (uint)(int)fs["minRepeatability"];
                p.MinDistBetweenBlobs = (float)fs["minDistBetweenBlobs"];
                p.FilterByColor = IsTrue(fs["filterByColor"]);
                p.BlobColor = (byte)(int)fs["blobColor"];
                p.FilterByArea = IsTrue(fs["filterByArea"]);
                p.MinArea = (float)fs["minArea"];
                p.MaxArea = (float)fs["maxArea"];
                p.FilterByCircularity = IsTrue(fs["filterByCircularity"]);
                p.MinCircularity = (float)fs["minCircularity"];
                p.MaxCircularity = (float)fs["maxCircularity"];
                p.FilterByInertia = IsTrue(fs["filterByInertia"]);
                p.MinInertiaRatio = (float)fs["minInertiaRatio"];
                p.MaxInertiaRatio = (float)fs["maxInertiaRatio"];
                p.FilterByConvexity = IsTrue(fs["filterByConvexity"]);
                p.MinConvexity = (float)fs["minConvexity"];
                p.MaxConvexity = (float)fs["maxConvexity"];
                detector = Cv.SimpleBlobDetector.Create(p);
            }
        }

        public void detect(Mat image, MatOfKeyPoint keypoints)
        {
            Cv.KeyPoint[] found = detector.Detect(image.m);
            keypoints.keyPoints = Array.ConvertAll(found, k => new KeyPoint(new Point(k.Pt.X, k.Pt.Y), k.Size));
        }

        private static bool IsTrue(Cv.FileNode node)
        {
            return string.Equals(node.ReadString(""), "True", StringComparison.OrdinalIgnoreCase);
        }
    }
}
