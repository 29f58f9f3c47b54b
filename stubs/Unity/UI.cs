// Stand-in for the Unity engine's UI (UnityEngine.UI): Button, Toggle, Slider, InputField, Text and
// Image, with the state the scripts read and set. A Text prints `NAME: text` when its text changes;
// drawing belongs to the renderer.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public bool interactable = true;
        public readonly ButtonClickedEvent onClick = new ButtonClickedEvent();

        public class ButtonClickedEvent
        {
            private readonly List<Action> listeners = new List<Action>();

            public void AddListener(Action call)
            {
                listeners.Add(call);
            }

            public void Invoke()
            {
                foreach (Action call in listeners.ToArray())
                    call();
            }
        }
    }

    public class Toggle : MonoBehaviour
    {
        public bool isOn;
        public bool interactable = true;
    }

    public class Slider : MonoBehaviour
    {
        public float value;
    }

    public class InputField : MonoBehaviour
    {
        public string text = string.Empty;
    }

    public class Text : MonoBehaviour
    {
        private string current = string.Empty;

        public string text
        {
            get { return current; }
            set
            {
                if (value != current && !Engine.Loading)
                    Console.WriteLine(gameObject.name + ": " + value);
                current = value;
            }
        }
    }

    public class Image : MonoBehaviour
    {
        public Color color = Color.white;
    }
}
