// Stand-in for OpenCVForUnity's CascadeClassifier: OpenCvSharp's Haar cascade detector.
using System;
using Cv = OpenCvSharp;

namespace OpenCVForUnity
{
    public class CascadeClassifier
    {
        private readonly Cv.CascadeClassifier classifier;

        public CascadeClassifier(string filename)
        {
            classifier = new Cv.CascadeClassifier(filename);
        }

        public void detectMultiScale(Mat image, MatOfRect objects, double scaleFactor, int minNeighbors, int flags, Size minSize, Size maxSize)
        {
            Cv.Rect[] found = classifier.DetectMultiScale(image.m, scaleFactor, minNeighbors, (Cv.HaarDetectionTypes)flags, minSize.ToCv(), maxSize.ToCv());
            objects.rects = Array.ConvertAll(found, r => new Rect(r.X, r.Y, r.Width, r.Height));
        }
    }
}
