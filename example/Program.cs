// The start: registers and loads the scene "Main", runs the frame loop in real time and applies the
// commands read from standard input at the start of a frame.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using TouchScript.InputSources;
using UnityEngine;
using UnityEngine.SceneManagement;

BlockingCollection<string> commands = new BlockingCollection<string>();
// Standard input is read on a background thread so that ReadLine never stalls the frame loop; the
// end of input queues "quit".
new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null)
        commands.Add(line);
    commands.Add("quit");
}) { IsBackground = true }.Start();

MainScene.Register();
SceneManager.LoadScene("Main");
// A zero-length first frame only builds the scene, because LoadScene takes effect at the end of a
// frame; Awake and Start run on the next frame.
Host.Frame(0);
Dictionary<KeyCode, double> holds = new Dictionary<KeyCode, double>();
Stopwatch clock = Stopwatch.StartNew();
double last = 0;
while (true)
{
    // Read once per pass, so the holds set and released in this pass use the same time.
    double now = clock.Elapsed.TotalSeconds;
    while (commands.TryTake(out string command))
    {
        // Splits at the first space: parts[1] is the whole rest of the line, which key and click
        // use, and arguments are its words. For example, "hold W 1.5" holds W until 1.5 s from
        // now.
        string[] parts = command.Split(' ', 2);
        string[] arguments = parts.Length > 1 ? parts[1].Split(' ') : new string[0];
        switch (parts[0])
        {
            case "key":
                Host.KeyDown(Enum.Parse<KeyCode>(parts[1]));
                break;
            case "hold":
                KeyCode held = Enum.Parse<KeyCode>(arguments[0]);
                // A repeated hold of the same key replaces its release time.
                holds[held] = now + double.Parse(arguments[1], CultureInfo.InvariantCulture);
                Host.Hold(held, true);
                break;
            case "touch":
                // "touch 0.25 0.5" reaches the tap handler as (480, 540) before any remapper.
                UnityEngine.Object.FindObjectOfType<TuioInput>().AddCursor(float.Parse(arguments[0], CultureInfo.InvariantCulture), float.Parse(arguments[1], CultureInfo.InvariantCulture));
                break;
            case "click":
                MqttSender sender = UnityEngine.Object.FindObjectOfType<MqttSender>();
                // The button object is named after the rest of the line, and it stays in the scene
                // from then on.
                GameObject button = new GameObject(parts[1]);
                if (parts[1] == "Video" || parts[1] == "Picture")
                    sender.ChangeFile(button);
                else
                    sender.Ctrl(button);
                break;
            case "screen":
                Console.Write(Host.Print());
                break;
            case "quit":
                Host.Quit();
                return;
            default:
                Console.WriteLine("Unknown command: " + command);
                break;
        }
    }
    // Iterates over a copy because entries are removed inside the loop.
    foreach (KeyValuePair<KeyCode, double> hold in new List<KeyValuePair<KeyCode, double>>(holds))
    {
        if (hold.Value <= now)
        {
            Host.Hold(hold.Key, false);
            holds.Remove(hold.Key);
        }
    }
    // Each step is the real time since the last frame, so a slow pass yields a longer step.
    Host.Frame((float)(now - last));
    last = now;
    Thread.Sleep(16);
}
