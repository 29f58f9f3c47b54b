// Stand-in for OpenCVForUnity's FpsMonitor component, which draws the frame rate on screen.
// Drawing belongs to the renderer, so it does nothing.
using UnityEngine;

namespace OpenCVForUnity
{
    public class FpsMonitor : MonoBehaviour
    {
    }
}
