// The start: plays the Unity player's part in a console. Reads one command a line, runs the frames it asks
// for, then prints the screen as text. --android runs it as the Android build.
using System;
using System.Linq;
using UnityEngine;

var scene = new Scene(args.Contains("--android"));
scene.Wait(1);
Console.Write(scene.Screen());
string line;
while ((line = Console.ReadLine()) != null)
{
    string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    int Count(int at) => w.Length > at ? int.Parse(w[at]) : 1;
    try
    {
        switch (w.FirstOrDefault())
        {
            case null:
                continue;
            case "key":
                scene.Hold(w[1] switch { "space" => KeyCode.Space, "left" => KeyCode.LeftArrow, "right" => KeyCode.RightArrow, _ => KeyCode.Return }, Count(2));
                break;
            case "click":
                scene.Click(float.Parse(w[1]), float.Parse(w[2]));
                break;
            case "press":
                scene.Press(w[1], Count(2));
                break;
            case "tilt":
                Input.gyro.rotationRateUnbiased = new Vector3(float.Parse(w[1]), 0, 0);
                break;
            case "wait":
                scene.Wait(Count(1));
                break;
            default:
                throw new FormatException();
        }
    }
    catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is System.Collections.Generic.KeyNotFoundException)
    {
        Console.WriteLine("commands: key space|left|right|other [frames], click x y, press fire|up|right|reset|sound|music [frames], tilt rate, wait frames");
        continue;
    }
    Console.Write(scene.Screen());
}
