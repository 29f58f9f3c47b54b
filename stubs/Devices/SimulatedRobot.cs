// Stand-in for the MobBob robot itself (a device): a two-legged walker whose board reads commands
// like "<FW,2>" (code, then repetitions after a comma) from its serial link. It prints each command
// it gets and, one second per repetition later (at least one, by engine Time.time), answers with
// the code alone, e.g. "<FW>". It sits behind both the paired classic module "MobBob" (BtConnector)
// and the Bluno and HM-10 boards (BleCentral); only the link that is up hears the answers.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class SimulatedRobot
{
    private static string input = string.Empty;
    private static readonly List<KeyValuePair<float, string>> answers = new List<KeyValuePair<float, string>>();

    /// <summary>Puts the robot, the classic Bluetooth and the BLE stack back to their first state.</summary>
    public static void Reset()
    {
        LinkClosed();
        BtConnector.Reset();
        BleCentral.Reset();
    }

    /// <summary>Text arriving over the serial link; complete "<...>" commands are carried out.</summary>
    internal static void Receive(string data)
    {
        input += data;
        int start = input.IndexOf('<');
        int end = start < 0 ? -1 : input.IndexOf('>', start);
        while (end >= 0)
        {
            string command = input.Substring(start, end - start + 1);
            input = input.Substring(end + 1);
            Console.WriteLine("robot: " + command);

            string[] parts = command.Substring(1, command.Length - 2).Split(',');
            int count = 1;
            if (parts.Length > 1)
            {
                int.TryParse(parts[1], out count);
            }
            answers.Add(new KeyValuePair<float, string>(Time.time + Math.Max(count, 1), "<" + parts[0] + ">"));

            start = input.IndexOf('<');
            end = start < 0 ? -1 : input.IndexOf('>', start);
        }
    }

    internal static bool HasAnswer()
    {
        return NextAnswer() >= 0;
    }

    /// <summary>The earliest answer whose time has come, or null.</summary>
    internal static string TakeAnswer()
    {
        int ndx = NextAnswer();
        if (ndx < 0)
        {
            return null;
        }
        string line = answers[ndx].Value;
        answers.RemoveAt(ndx);
        return line;
    }

    /// <summary>The link went down: half-read input and unsent answers are lost.</summary>
    internal static void LinkClosed()
    {
        input = string.Empty;
        answers.Clear();
    }

    private static int NextAnswer()
    {
        int found = -1;
        for (int i = 0; i < answers.Count; i++)
        {
            if (answers[i].Key <= Time.time && (found < 0 || answers[i].Key < answers[found].Key))
            {
                found = i;
            }
        }
        return found;
    }
}
