// Reads one user action a line, runs one frame after each and prints what came of it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The creature list is every prefab in ZNetScene.instance that carries a Character component,
/// shown by its prefab name. These are the names the kill command takes.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Host host = new Host();
        Console.WriteLine("Creatures: " + string.Join(", ", ZNetScene.instance.m_prefabs
            .Where(p => p.GetComponent<Character>() != null).Select(p => p.name)));
        Console.WriteLine("Commands: kill <creature> [count] [level], lang <language>, key <KeyCode>, " +
            "click <text>, type <text>, screen, join admin|player|vanilla, leave");
        string line;
        // The loop runs until standard input closes and ReadLine gives null. An empty line falls
        // through to the default branch, which runs a frame and prints nothing.
        while ((line = Console.ReadLine()) != null)
        {
            // The line is split at the first space only, so the argument keeps its own spaces. For
            // example, "click Same chance for all" gives the command "click" and the argument
            // "Same chance for all".
            string[] words = line.Trim().Split(' ', 2);
            string arg = words.Length > 1 ? words[1] : "";
            switch (words[0])
            {
                case "kill":
                    Kill(host, arg.Split(' ', StringSplitOptions.RemoveEmptyEntries));
                    break;
                case "lang":
                    host.Lang(arg);
                    Console.WriteLine("Language: " + arg);
                    break;
                case "key":
                    KeyCode key;
                    // The parse ignores case, so "escape" and "f7" both work. Enum.TryParse also
                    // accepts a numeric string such as "27", even one that names no member.
                    if (Enum.TryParse(arg, true, out key)) host.Key(key);
                    else Console.WriteLine("No key " + arg + ". Keys: " + string.Join(", ", Enum.GetNames(typeof(KeyCode))));
                    break;
                case "click":
                    if (!host.Click(arg)) Console.WriteLine("Nothing on screen starts with \"" + arg + "\".");
                    break;
                case "type":
                    host.Type(arg);
                    break;
                case "screen":
                    host.Frame();
                    foreach (string s in host.Screen()) Console.WriteLine(s);
                    break;
                case "join":
                    if (arg != "admin" && arg != "player" && arg != "vanilla")
                    {
                        Console.WriteLine("join admin, join player or join vanilla");
                        break;
                    }
                    // The three choices map onto the two flags like this: vanilla passes (false,
                    // false), player passes (true, false) and admin passes (true, true).
                    host.Join(arg != "vanilla", arg == "admin");
                    Console.WriteLine("Joined a dedicated server" + (arg == "vanilla" ? " without the mod." : " as " + arg + "."));
                    break;
                case "leave":
                    host.Leave();
                    Console.WriteLine("Back in the single-player world.");
                    break;
                default:
                    host.Frame();
                    // An empty line still gets its frame but prints no error.
                    if (words[0].Length > 0) Console.WriteLine("Unknown command " + words[0] + ".");
                    break;
            }
        }
    }

    /// <summary>
    /// The count and level both default to 1. For example, "kill Boar 20 3" gives count 20 and
    /// level 3, while "kill Boar" gives 1 and 1.
    /// </summary>
    private static void Kill(Host host, string[] args)
    {
        int count = 1, level = 1;
        // If TryParse fails it leaves 0 in count or level, but the usage branch returns before
        // either value is used. A missing creature name also ends up here.
        if (args.Length == 0 || (args.Length > 1 && !int.TryParse(args[1], out count)) ||
            (args.Length > 2 && !int.TryParse(args[2], out level)))
        {
            host.Frame();
            Console.WriteLine("kill <creature> [count] [level]");
            return;
        }
        Dictionary<string, int> counts = host.Kill(args[0], count, level);
        // host.Kill gives null for a creature name it does not know. Otherwise it gives a map from
        // each dropped item's prefab name to how many of it dropped.
        if (counts == null)
        {
            Console.WriteLine("No creature " + args[0] + ".");
            return;
        }
        // Both the creature and each dropped item are shown through Host.Name, applied to the
        // prefab looked up by name.
        Console.WriteLine(Host.Name(ZNetScene.instance.GetPrefab(args[0])) + " x" + count + ", level " + level + ": " +
            string.Join(", ", counts.Select(c => Host.Name(ZNetScene.instance.GetPrefab(c.Key)) + " " + c.Value)));
    }
}
