/*
 * Writes debug messages to a UI Text on the object tagged DebugText while the static switch is on,
 * and hides the object carrying HideDebugTextWhenDisabled when it is off.
 */
using UnityEngine;
using UnityEngine.UI;


public class AppUtilities
{
    public static bool DebugPrintsEnabled = false;

    public static void DebugPrint(string text)
    {
        // Each call replaces the shown text with the trimmed message and does nothing if no tagged
        // object or Text component is found.
        if (DebugPrintsEnabled)
        {
            GameObject debugText = GameObject.FindGameObjectWithTag("DebugText");
            if (debugText != null)
            {
                Text t = debugText.GetComponent<Text>();
                if (t != null)
                {
                    t.text = text.Trim();
                }
            }
        }
    }

}


public class HideDebugTextWhenDisabled : MonoBehaviour
{
    void Start()
    {
        if (!AppUtilities.DebugPrintsEnabled)
        {
            gameObject.SetActive(false);
        }
    }

}
