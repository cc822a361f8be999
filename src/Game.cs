/*
 * Runs the game without a window: BuildScene assembles the scene's objects and their private
 * serialized fields, then Main drives Engine frames while a background thread queues console lines
 * for Command. Command turns each line into a manager or server call, or into held keys, button
 * state and mouse position. The reader thread and the frame loop share only the
 * BlockingCollection, and every command runs on the frame thread between frames. Command and Show
 * use the static _manager and _server that BuildScene sets, so BuildScene must run first, as Main
 * and the tests both do. An exception from a frame or a command is logged and the loop goes on;
 * end of input or quit ends it.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using DefaultNamespace;
using TMPro;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

/// <summary>
/// The start: builds the scene as Unity loads it, runs its frames and takes typed commands in place of
/// the scene's keys, mouse, buttons and input fields.
/// </summary>
public static class Game
{
    /// <summary>
    /// Set by BuildScene and read by Command; before BuildScene runs, any command that reaches them
    /// throws NullReferenceException.
    /// </summary>
    private static IngameNetworkPlayManager _manager;
    private static NewBehaviourScript _server;

    public static void Main()
    {
        BuildScene();
        // Hands lines from the reader thread to the frame loop; ReadLine blocks, so it runs on its
        // own thread and the loop only polls with TryTake.
        var commands = new BlockingCollection<string>();
        // Marked as background so a reader still blocked in ReadLine does not keep the process
        // alive after quit returns from Main.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                commands.Add(line);
            }
            // End of input: once the lines already queued are taken, IsCompleted turns true and
            // the loop stops.
            commands.CompleteAdding();
        }) { IsBackground = true }.Start();
        var clock = Stopwatch.StartNew();
        var last = 0.0;
        while (!commands.IsCompleted)
        {
            try
            {
                var now = clock.Elapsed.TotalSeconds;
                // Advances by the real seconds since the previous pass, about 0.016 plus the
                // frame's own cost; the clock starts after BuildScene, so building time is not fed
                // to the first frame.
                Engine.Frame((float)(now - last));
                // Updated only after Frame returns: if Frame throws, the skipped time is added to
                // the next pass's delta.
                last = now;
                while (commands.TryTake(out var line))
                {
                    // quit returns at once, leaving any later queued lines unrun.
                    if (!Command(line))
                    {
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                // If a command throws, the lines queued after it stay in the collection and run on
                // the next pass, after the sleep.
                Debug.LogError(e);
            }
            Thread.Sleep(16);
        }
    }

    /// <summary>
    /// Loads the scene with the objects, prefabs and serialized fields that the Unity scene holds,
    /// in an order in which each Start finds what it reads.
    /// </summary>
    public static IngameNetworkPlayManager BuildScene()
    {
        // Empties the scene and releases all input first, so each call, once per test, starts from
        // nothing.
        Engine.Clear();
        // Created first, so FindWithTag("NetWork"), which returns the first active match in
        // creation order, finds this object even when other NetWork components exist.
        new GameObject("NetWork") { tag = "NetWork" }.AddComponent<NetWork>();
        var camera = new GameObject("Main Camera").AddComponent<Camera>();
        var canvas = new GameObject("Canvas");
        // Prefab takes the object out of the scene: its components get no Start or Update and
        // FindObjectsOfType never sees them; only Instantiate copies appear.
        var namePad = Engine.Prefab("NamePad");
        namePad.AddComponent<TextMeshProUGUI>();
        var bullet = Engine.Prefab("Bullet");
        bullet.AddComponent<Rigidbody2D>();
        bullet.AddComponent<SpriteRenderer>();
        // AddComponent runs Awake at once but Start waits for the first Engine.Frame, so the
        // fields assigned after it are in place when Start reads them.
        var statics = new GameObject("IngameStaticManager").AddComponent<IngameStaticManager>();
        statics.inGameNamePad = namePad;
        statics.canvas = canvas;
        statics.mainCamera = camera;
        statics.bullet = bullet;

        var dispenser = new GameObject("PollingObjectDispenser").AddComponent<PollingObjectDispenser>();
        SetField(dispenser, "poolingObject", bullet);
        SetField(dispenser, "poolSize", 20);

        // NameToLayer gives 6 from the layer names table, so a Physics2D.Raycast mask must include
        // bit 1 << 6 = 64 to hit this circle.
        var player = new GameObject("Player") { tag = "Player", layer = LayerMask.NameToLayer("Player") };
        player.AddComponent<Rigidbody2D>();
        player.AddComponent<SpriteRenderer>();
        player.AddComponent<CircleCollider2D>();
        var playerScript = player.AddComponent<Player>();
        // The tests rely on these values: speed 5 gives a velocity of (5, 5) under W and D, and
        // bulletSpeed 20 a bullet velocity of (20, 0) when aiming right.
        playerScript.speed = 5;
        playerScript.hp = 100;
        playerScript.playerInformation = new PlayerInformation { damage = 10 };
        SetField(playerScript, "bulletCoolDownTime", 0.2f);
        SetField(playerScript, "bulletSpeed", 20f);
        SetField(playerScript, "bulletLifeTime", 1f);

        var anotherPlayer = Engine.Prefab("AnotherPlayer");
        anotherPlayer.AddComponent<Rigidbody2D>();
        anotherPlayer.AddComponent<SpriteRenderer>();
        anotherPlayer.AddComponent<AnotherPlayer>();

        _manager = new GameObject("IngameNetworkPlayManager").AddComponent<IngameNetworkPlayManager>();
        SetField(_manager, "player", player);
        SetField(_manager, "anotherPlayerPrefab", anotherPlayer);
        new GameObject("AnotherPlayersManager").AddComponent<AnotherPlayersManager>();
        _server = new GameObject("Server").AddComponent<NewBehaviourScript>();
        return _manager;
    }

    /// <summary>
    /// Sets a serialized field by name, private or public, as the scene file does.
    /// </summary>
    private static void SetField(object target, string field, object value)
    {
        // GetField returns null for a misspelt name, so SetValue then throws
        // NullReferenceException; a value of the wrong type, such as an int for a float field,
        // throws ArgumentException.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }

    /// <summary>
    /// Runs one typed command; false for quit.
    /// </summary>
    public static bool Command(string line)
    {
        // Splits off the first word only: "aim 960 432" gives "aim" and "960 432"; a blank line
        // gives "" and falls to the unknown case.
        var parts = line.Trim().Split(' ', 2);
        var argument = parts.Length > 1 ? parts[1].Trim() : "";
        switch (parts[0])
        {
            case "url": _manager.ChangeURL(argument); break;
            case "name": _manager.ChangeName(argument); break;
            case "id": _manager.ChangeId(argument); break;
            case "generate": _manager.Generate(); break;
            case "connect": _manager.Connect(); break;
            case "once": _manager.playGameOnce(); break;
            case "play": _manager.PlayGameForTick(); break;
            case "stop": _manager.stop = true; break;
            case "server": _server.ServerCreate(); break;
            case "freeze": Player.Instance.Stop(); break;
            case "unfreeze": Player.Instance.DisStop(); break;
            // Only the held state is set; the next Engine.Frame turns a change from released to
            // held into a one-frame button-down.
            case "fire": Input.leftButtonHeld = true; break;
            case "cease": Input.leftButtonHeld = false; break;
            case "show": Show(); break;
            case "quit": return false;
            case "keys":
                // Replaces the held set, so "keys" alone releases everything; "keys wd" holds W
                // and D, and characters that parse to no KeyCode are skipped.
                Input.heldKeys.Clear();
                foreach (var letter in argument.ToUpper())
                {
                    if (Enum.TryParse(letter.ToString(), out KeyCode key))
                    {
                        Input.heldKeys.Add(key);
                    }
                }
                break;
            case "aim":
                // Screen pixels with the centre at (960, 540); fewer than two numbers throws
                // IndexOutOfRangeException and a non-number FormatException, which Main logs.
                var xy = argument.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(float.Parse).ToArray();
                Input.mousePosition = new Vector3(xy[0], xy[1], 0);
                break;
            default: Console.WriteLine("unknown command: " + line); break;
        }
        return true;
    }

    /// <summary>
    /// Prints what the screen holds: the players, the name labels and the bullets in flight.
    /// </summary>
    private static void Show()
    {
        foreach (var p in Object.FindObjectsOfType<DefaultPlayer>())
        {
            Console.WriteLine($"{p.name} \"{p.playerName}\" at {p.transform.position} facing {p.transform.up} {p.GetComponent<SpriteRenderer>().color} hp {p.hp}");
        }
        foreach (var label in Object.FindObjectsOfType<TextMeshProUGUI>())
        {
            Console.WriteLine($"label \"{label.text}\" at {label.transform.position}");
        }
        // Counts active objects named after the Bullet prefab: copies are named "Bullet(Clone)",
        // the prefab itself is out of the scene, and deactivated bullets are skipped by
        // FindObjectsOfType.
        Console.WriteLine($"bullets in flight: {Object.FindObjectsOfType<Rigidbody2D>().Count(b => b.name.StartsWith("Bullet"))}");
    }
}
