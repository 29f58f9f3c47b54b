/*
 * Runs the app as a text-driven loop with no screen: Main registers the scenes, loads the one
 * named by the first argument and hands stdin to Run. Run steps the engine once per frame and,
 * when no wait is pending, takes at most one input line and passes it to Execute. Execute's result
 * becomes the number of frames to skip before the next line, or ends the loop when negative.
 * Execute finds its targets through Shown, which sees only active objects, and Look prints the
 * same active tree, so what Look shows is what commands can reach. In real time a reader thread
 * fills a queue that the frame loop drains; otherwise lines are read in step with frames.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: loads a scene (MobBobStartMenu by default), runs 30 frames a second and turns typed
/// lines into taps, one command a frame: click, toggle, slide, type, hear, camera, wait, look,
/// quit. The end of the input quits too.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        // Registers the scene builders before any scene is loaded by name.
        Scenes.Register();
        Engine.LoadScene(args.Length > 0 ? args[0] : "MobBobStartMenu");
        Run(Console.In, true);
    }

    /// <summary>In real time frames follow the clock; otherwise they are stepped without waiting.</summary>
    public static void Run(TextReader input, bool realTime)
    {
        // Filled by the reader thread and drained by the frame loop; the concurrent queue lets
        // both sides use it without a lock.
        ConcurrentQueue<string> typed = new ConcurrentQueue<string>();
        bool ended = false;
        if (realTime)
        {
            // Reading on its own thread keeps a blocking Console read from stalling frames; as a
            // background thread it does not keep the process alive once the loop ends.
            new Thread(() =>
            {
                string typedLine;
                while ((typedLine = input.ReadLine()) != null)
                    typed.Enqueue(typedLine);
                // Set only after the last line is queued, so a reader that sees it true and then
                // finds the queue empty knows no line is still coming.
                Volatile.Write(ref ended, true);
            }) { IsBackground = true }.Start();
        }
        Stopwatch clock = Stopwatch.StartNew();
        int waitFrames = 0;
        for (int frame = 1; ; frame++)
        {
            Engine.Step();
            if (realTime)
            {
                // Milliseconds until this frame is due, measured from the start rather than from
                // the last frame, so a slow frame is caught up by skipping the sleep instead of
                // drifting; with a frame time of 1/30 s, frame 30 is due at 1000 ms, and at 980 ms
                // elapsed the loop sleeps 20 ms.
                int ahead = (int)(frame * Engine.FrameTime * 1000) - (int)clock.ElapsedMilliseconds;
                if (ahead > 0)
                    Thread.Sleep(ahead);
            }
            if (waitFrames > 0)
            {
                // A pending wait skips input entirely, so lines typed meanwhile stay queued.
                waitFrames--;
            }
            else
            {
                string line;
                if (realTime)
                {
                    // The flag is read before the dequeue; reading it after could see true for a
                    // line queued just after a failed dequeue, and the loop would quit with that
                    // line unread.
                    bool done = Volatile.Read(ref ended);
                    if (!typed.TryDequeue(out line) && done)
                        break;
                }
                else if ((line = input.ReadLine()) == null)
                {
                    break;
                }
                // In real time, line stays null on frames where nothing was typed, and those
                // frames just pass.
                if (line != null)
                {
                    // Trimming keeps leading or trailing spaces from producing an empty command or
                    // spoiling a name.
                    waitFrames = Execute(line.Trim());
                    if (waitFrames < 0)
                        break;
                }
            }
        }
        // Reached on quit or at end of input; the engine is shut down either way.
        Engine.Quit();
    }

    /// <summary>Carries out one typed command; gives the frames to wait after it, or -1 to quit.</summary>
    public static int Execute(string line)
    {
        // Splits at the first space only, so "type Name hello world" gives the command type and
        // rest "Name hello world"; a blank line gives the command "", which returns 0.
        string[] parts = line.Split(' ', 2);
        string command = parts[0];
        string rest = parts.Length > 1 ? parts[1].Trim() : string.Empty;
        // Any exception from a command, such as a bad number after wait or a missing value after
        // slide, is printed and treated as a zero wait, so the loop keeps running.
        try
        {
            switch (command)
            {
                case "":
                    return 0;
                case "quit":
                    return -1;
                case "wait":
                    // Seconds are converted to frames and rounded; at 1/30 s a frame, "wait 0.5"
                    // gives 15 frames. The invariant culture makes the decimal point a dot
                    // whatever the machine's locale.
                    return (int)Math.Round(double.Parse(rest, CultureInfo.InvariantCulture) / Engine.FrameTime);
                case "look":
                    Look();
                    return 0;
                case "hear":
                    SpeechToText.Hear(rest);
                    return 0;
                case "camera":
                    WebCamTexture.Source = rest;
                    return 0;
                case "click":
                    Button button = Shown<Button>(rest);
                    // Disabled buttons are refused the same way as missing ones; Invoke runs the
                    // listeners that Scenes attached.
                    if (button != null && button.interactable)
                        button.onClick.Invoke();
                    else
                        Console.WriteLine("no shown, interactable button " + rest);
                    return 0;
                case "toggle":
                    Toggle toggle = Shown<Toggle>(rest);
                    if (toggle != null && toggle.interactable)
                        toggle.isOn = !toggle.isOn;
                    else
                        Console.WriteLine("no shown, interactable toggle " + rest);
                    return 0;
                case "slide":
                    string[] nameValue = rest.Split(' ');
                    // Only the first two words are used, and a missing value throws and is
                    // reported by the catch; unlike click and toggle, no interactable check is
                    // made.
                    Slider slider = Shown<Slider>(nameValue[0]);
                    if (slider != null)
                        slider.value = float.Parse(nameValue[1], CultureInfo.InvariantCulture);
                    else
                        Console.WriteLine("no shown slider " + nameValue[0]);
                    return 0;
                case "type":
                    // The name ends at the first space and all the rest is the text, spaces kept;
                    // with no text the field is emptied.
                    string[] nameText = rest.Split(' ', 2);
                    InputField field = Shown<InputField>(nameText[0]);
                    if (field != null)
                        field.text = nameText.Length > 1 ? nameText[1] : string.Empty;
                    else
                        Console.WriteLine("no shown field " + nameText[0]);
                    return 0;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("Error: " + e);
            return 0;
        }
        // Reached only by commands that no case returns for.
        Console.WriteLine("unknown command: " + line);
        return 0;
    }

    private static T Shown<T>(string name) where T : Component
    {
        // Returns the first match in Engine.Objects order; activeInHierarchy skips objects under
        // an inactive parent, and a name shared by several objects resolves to the first shown one
        // that has the component.
        foreach (GameObject go in Engine.Objects)
        {
            if (go.name == name && go.activeInHierarchy && go.GetComponent<T>() != null)
                return go.GetComponent<T>();
        }
        return null;
    }

    /// <summary>Prints every shown object with its text, state or value, children indented: the screen.</summary>
    private static void Look()
    {
        Console.WriteLine("--- " + Engine.SceneName);
        foreach (GameObject go in Engine.Objects)
        {
            // Only roots start a walk and children are reached by the recursion, so each shown
            // object prints once.
            if (go.transform.parent == null)
                Look(go, "");
        }
        Console.WriteLine("---");
    }

    private static void Look(GameObject go, string indent)
    {
        // Skipping an inactive object also skips its whole subtree, which matches what Shown can
        // reach.
        if (!go.activeInHierarchy)
            return;
        string line = indent + go.name;
        if (go.GetComponent<Button>() != null)
            line += go.GetComponent<Button>().interactable ? " [button]" : " [button, disabled]";
        if (go.GetComponent<Toggle>() != null)
            line += (go.GetComponent<Toggle>().isOn ? " [on" : " [off") + (go.GetComponent<Toggle>().interactable ? "]" : ", disabled]");
        if (go.GetComponent<Slider>() != null)
            line += " = " + go.GetComponent<Slider>().value.ToString(CultureInfo.InvariantCulture);
        if (go.GetComponent<InputField>() != null)
            line += " [field] \"" + go.GetComponent<InputField>().text + "\"";
        if (go.GetComponent<Text>() != null)
            line += " \"" + go.GetComponent<Text>().text + "\"";
        if (go.GetComponent<Image>() != null)
            line += " " + go.GetComponent<Image>().color;
        Console.WriteLine(line);
        // Each level down adds two spaces of indent.
        for (int i = 0; i < go.transform.childCount; i++)
            Look(go.transform.GetChild(i).gameObject, indent + "  ");
    }
}
