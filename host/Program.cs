// The start: does the engine host's part, as ../shared/STANDIN.md sets out. It makes the input actions,
// the prefabs and the three scenes that the scripts load, with the serialized values that they bind,
// loads "Menu", then reads input commands and prints the screen, a plain text stand-in for the renderer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

/// <summary>
/// Builds the prefabs and the scene builders once, then reads commands in a loop. Each line either
/// queues an input event or advances frames. Queued events only act on the next frame, so a press
/// is seen after the following wait.
/// </summary>
public static class Program
{
    const float Bpm = 176;

    public static void Main(string[] args) => Run(Console.In, Console.Out, args);

    /// <summary>Runs the game on the commands read from input: press, release, stick and wait.</summary>
    public static void Run(TextReader input, TextWriter screen, params string[] args)
    {
        // An optional first argument seeds UnityEngine.Random, so the same seed and commands give
        // the same run. A non-integer argument makes int.Parse throw before anything is built.
        if (args.Length > 0) UnityEngine.Random.InitState(int.Parse(args[0]));
        // Step checks both orders of a layer pair, so this one entry stops every contact between
        // two objects that are both on layer 3.
        Physics2D.IgnoreLayerCollision(3, 3);
        var actions = Actions();
        // Built before any Load, while Engine.loading is false, so this object and the other
        // prefabs here never enter Engine.objects. They are never woken, updated, printed or
        // unloaded, and only serve as originals for Instantiate.
        var ppl = Ppl();
        var rip = new GameObject("rip");
        Add<rip>(rip, new { bell = Add<AudioSource>(rip), skull = Add<SpriteRenderer>(rip), time = 1.5f });
        var player = Make("player", 0, 0, tag: "Player");
        Add<player>(player, new
        {
            maxAngleVel = 180f, dashcdlen = 1f, bigscale = 1.5f, scaleinterp = 2f, analogmultiplier = 5f, pplspeed = 5f,
            pplspeedmodifier = 0.5f, ppl, input = Add<PlayerInput>(player, new { actions }), rip,
        });
        Add<controller>(player);
        // A second, separate critter becomes a child of player, so each copy of player carries its
        // own. The ppl field above points outside player's tree, so Instantiate leaves it aimed at
        // the detached prefab instead of remapping it.
        Ppl().transform.parent = player.transform;
        // Each builder runs on every load of its scene, so going back to a scene builds it from
        // new objects.
        Engine.scenes["Menu"] = () => Menu(player, actions);
        Engine.scenes["maingame"] = () => MainGame(ppl);
        Engine.scenes["endscreen"] = EndScreen;
        // Load runs Awake at once. Start and Update wait for the first Frame, which only a wait
        // command triggers.
        Engine.Load("Menu");

        var devices = new Dictionary<string, InputDevice> { ["keyboard"] = new Keyboard() };
        for (string line; (line = input.ReadLine()) != null;)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            // A wait runs round(seconds / FrameTime) frames and then prints. For example, wait 0.5
            // runs 30 frames and wait 0.01 rounds 0.6 up to 1. A negative time, or one under half
            // a frame, runs no frames but still prints.
            if (words[0] == "wait" && words.Length == 2 && float.TryParse(words[1], CultureInfo.InvariantCulture, out var seconds))
            {
                for (int frames = (int)Math.Round(seconds / Engine.FrameTime); frames > 0; frames--) Engine.Frame();
                Print(screen, devices);
                continue;
            }
            // A device word starting with gamepad, such as gamepad2, makes a fresh Gamepad the
            // first time it appears with a control after it. So one command can both create a pad
            // and act on it.
            if (words.Length > 2 && !devices.ContainsKey(words[1]) && words[1].StartsWith("gamepad")) devices[words[1]] = new Gamepad();
            // An unknown device or control name leaves control null, which falls through to the
            // usage line.
            var control = words.Length > 2 && devices.TryGetValue(words[1], out var device) ? device[words[2]] : null;
            float x = 0, y = 0;
            // stick needs exactly five words with both numbers parsable. The pair is queued as a
            // Vector2, which PlayerInput passes on unchanged as the analog value.
            if (control != null && words[0] == "stick" && words.Length == 5
                && float.TryParse(words[3], CultureInfo.InvariantCulture, out x) && float.TryParse(words[4], CultureInfo.InvariantCulture, out y))
                InputSystem.QueueEvent(control, new Vector2(x, y));
            else if (control != null && words.Length == 3 && words[0] is "press" or "release")
                InputSystem.QueueEvent(control, words[0] == "press" ? 1f : 0f);
            else
                screen.WriteLine("? " + line + " (press|release DEVICE CONTROL, stick DEVICE CONTROL X Y, wait SECONDS)");
        }
        // At the end of input every live object gets OnApplicationQuit. The motor speeds are then
        // printed a last time, without the object list.
        Engine.Live().ToList().ForEach(o => o.SendMessage("OnApplicationQuit"));
        PrintGamepads(screen, devices);
    }

    static void Print(TextWriter screen, Dictionary<string, InputDevice> devices)
    {
        screen.WriteLine(FormattableString.Invariant($"== {SceneManager.GetActiveScene().name} at {Engine.realtime:0.00}"));
        // Only objects active in the hierarchy are listed, and only those with an enabled
        // TextMeshPro or SpriteRenderer print a line. The text line wins when both are enabled.
        foreach (var o in Engine.Live())
        {
            var text = o.GetComponent<TextMeshPro>();
            var sprite = o.GetComponent<SpriteRenderer>();
            Vector3 p = o.transform.position, s = o.transform.localScale;
            var scale = FormattableString.Invariant($" scale ({s.x:0.00}, {s.y:0.00})");
            // The scale suffix is dropped when both axes print as 1.00. For example, localScale
            // (1.5, 1.5) adds scale (1.50, 1.50), while (1.001, 1) adds nothing.
            var line = FormattableString.Invariant($"{Name(o)} ({p.x:0.00}, {p.y:0.00})") + (scale == " scale (1.00, 1.00)" ? "" : scale);
            if (text?.enabled == true) screen.WriteLine($"{line} \"{text.text.Replace("\n", "\\n")}\" {Hex(text.color)}");
            else if (sprite?.enabled == true) screen.WriteLine($"{line} {Hex(sprite.color)}");
        }
        PrintGamepads(screen, devices);
    }

    static void PrintGamepads(TextWriter screen, Dictionary<string, InputDevice> devices)
    {
        foreach (var (name, device) in devices)
            if (device is Gamepad pad) screen.WriteLine(FormattableString.Invariant($"{name} motors {pad.lowFrequency:0.00} {pad.highFrequency:0.00}"));
    }

    static string Name(GameObject o) => o.transform.parent == null ? o.name : Name(o.transform.parent.gameObject) + "/" + o.name;

    /// <summary>
    /// Each channel is scaled by 255, rounded half to even by MathF.Round, clamped to 0..255 and
    /// written as two hex digits in RGBA order. For example, Color(1, 0.5f, 0) rounds 127.5 to 128
    /// and gives #FF8000FF.
    /// </summary>
    static string Hex(Color c) => "#" + string.Concat(new[] { c.r, c.g, c.b, c.a }.Select(v => Math.Clamp((int)MathF.Round(v * 255), 0, 255).ToString("X2")));

    /// <summary>One map: a 1D axis "horizontal", the stick "analog" and the button "dash", in three control schemes.</summary>
    static InputActionAsset Actions()
    {
        var map = new InputActionMap();
        var asset = new InputActionAsset { actionMaps = { map } };
        // Each scheme's bindings carry the scheme name as their group, so a PlayerInput on that
        // scheme routes only its own controls. Keyboard1 and Keyboard2 share the keyboard layout
        // but use different keys.
        foreach (var (scheme, layout, left, right, dash) in new[]
        {
            ("Keyboard1", "Keyboard", "a", "d", "w"),
            ("Keyboard2", "Keyboard", "leftArrow", "rightArrow", "upArrow"),
            ("Controller", "Gamepad", "leftTrigger", "rightTrigger", "buttonSouth"),
        })
        {
            asset.controlSchemes.Add(new InputControlScheme { name = scheme, bindingGroup = scheme });
            // The negative and positive names join these two bindings into one axis. PlayerInput
            // turns it into -1, 0 or 1 from which keys are held, and holding both gives 0.
            map.bindings.Add(new InputBinding { action = "horizontal", name = "negative", path = $"<{layout}>/{left}", groups = scheme });
            map.bindings.Add(new InputBinding { action = "horizontal", name = "positive", path = $"<{layout}>/{right}", groups = scheme });
            map.bindings.Add(new InputBinding { action = "dash", path = $"<{layout}>/{dash}", groups = scheme });
        }
        map.bindings.Add(new InputBinding { action = "analog", path = "<Gamepad>/leftStick", groups = "Controller" });
        return asset;
    }

    /// <summary>The critter and avatar: a box that the critter's Roamer steers, with its sprite as child 0.</summary>
    static GameObject Ppl()
    {
        var ppl = Make("ppl", 0, 0, tag: "lilguy");
        Add<Rigidbody2D>(ppl, new { drag = 2f });
        Add<Collider2D>(ppl, new { size = new Vector2(0.5f, 0.5f) });
        Add<Roamer>(ppl, new
        {
            velocity = 4.5f, dashvel = 500f, particles = Add<ParticleSystem>(ppl),
            sprite = Add<SpriteRenderer>(Make("sprite", 0, 0, ppl.transform)), boundx = 10.57f, boundy = 5.57f,
        });
        return ppl;
    }

    static void Menu(GameObject player, InputActionAsset actions)
    {
        var music = Add<AudioSource>(Make("music", 0, 0));
        music.Play();
        var playbutton = Make("playbutton", 0, 3.5f, tag: "playbutton");
        var blackscreen = Add<SpriteRenderer>(Make("blackscreen", 0, 0), new { color = new Color(0, 0, 0, 0) });
        var removebutton = Make("removebutton", 0, -3, tag: "removebutton");
        Add<Collider2D>(removebutton, new { size = new Vector2(6, 1.5f) });
        Add<removebutton>(removebutton, new
        {
            playbutton, sr = Add<SpriteRenderer>(removebutton, new { color = new Color(0.8f, 0.2f, 0.2f) }), pulsetime = 0.5f, pulsecolor = Color.white,
        });
        var instructions = Make("instructions", 0, 0);
        // While instructions is inactive, its child continuebutton is not live. It is not printed,
        // does not collide and is not woken until SetActive(true) wakes it.
        instructions.SetActive(false);
        var continuebutton = Make("continuebutton", 0, -3, instructions.transform);
        // A trigger box, so overlaps send OnTrigger messages. The removebutton box above is solid
        // and gets OnCollision messages instead.
        Add<Collider2D>(continuebutton, new { size = new Vector2(6, 1.5f), isTrigger = true });
        Add<continuebutton>(continuebutton, new
        {
            blackscreen, sr = Add<SpriteRenderer>(continuebutton, new { color = new Color(0.2f, 0.8f, 0.2f) }), pulsetime = 1f, pulsecolor = Color.white,
            musica = music, sceneID = 1, scenename = "maingame", deactivatetutorial = true,
        });
        Add<Collider2D>(playbutton, new { size = new Vector2(6, 5), isTrigger = true });
        // playbutton is filled last because its fields name instructions, blackscreen and
        // removebutton, which must already exist when Add copies them in.
        Add<playbutton>(playbutton, new
        {
            sr = Add<SpriteRenderer>(playbutton, new { color = new Color(0.5f, 0.5f, 0.5f) }), pulsetime = 0.5f, pulsecolor = Color.white,
            playerdisp = Add<TextMeshPro>(Make("label", 0, 3.5f)), failcolor = new Color(1, 0.3f, 0.3f),
            transition = Add<SpriteRenderer>(Make("transition", 0, -5.5f)).transform, transitiontime = 2f, instructions, blackscreen, removebutton,
        });
        Add<spawner>(Make("spawner", 0, 0), new
        {
            player, inputactions = actions, colors = new[]
            {
                new Color(1, 0, 0), new Color(0, 0, 1), new Color(0, 1, 0), new Color(1, 1, 0),
                new Color(1, 0, 1), new Color(0, 1, 1), new Color(1, 0.5f, 0), new Color(0.5f, 0, 1),
            },
        });
    }

    static void MainGame(GameObject ppl)
    {
        var musica = Add<AudioSource>(Make("musica", 0, 0, tag: "musica"));
        var cowbell = Add<AudioSource>(Make("cowbell", 0, 0));
        cowbell.Play();
        var gamestarter = Make("gamestarter", 0, 0);
        Add<gamestarter>(gamestarter, new { bpm = Bpm, text = Add<TextMeshPro>(gamestarter), musica, cowbell });
        var countdown = Make("countdown", 0, 1);
        Add<countdown>(countdown, new
        {
            text = Add<TextMeshPro>(countdown), collectathon = musica, bpm = Bpm,
            explosion = Add<SpriteRenderer>(Make("explosion", 0, 1), new { color = new Color(1, 0.6f, 0), enabled = false }),
        });
        var clock = Make("timer", 0, 5.5f);
        Add<timer>(clock, new { text = Add<TextMeshPro>(clock), secondsinround = 65.455f, collectathon = musica });
        Add<pplspawner>(Make("pplspawner", 0, 0), new { bpm = Bpm, ppl, collectathon = musica });
        var gameender = Make("gameender", 0, 2);
        Add<gameender>(gameender, new
        {
            text = Add<TextMeshPro>(gameender, new { text = "Finish!", enabled = false }), whistle = Add<AudioSource>(gameender),
            blackscreen = Add<SpriteRenderer>(Make("blackscreen", 0, 0), new { color = Color.black, enabled = false }), musica,
        });
        // Each wall's inner edge sits on Roamer's bound. 11.07 minus half of width 1 is 10.57,
        // equal to boundx, and 6.07 minus half of height 1 is 5.57, equal to boundy.
        foreach (var (tag, x, y, width, height) in new[]
        {
            ("wraphoriz", -11.07f, 0f, 1f, 14f), ("wraphoriz", 11.07f, 0f, 1f, 14f),
            ("wrapvert", 0f, -6.07f, 24f, 1f), ("wrapvert", 0f, 6.07f, 24f, 1f),
        })
            Add<Collider2D>(Make("wall", x, y, tag: tag), new { size = new Vector2(width, height) });
    }

    /// <summary>Eight result labels below the podium slots that Roamer pins the avatars to, and a back button.</summary>
    static void EndScreen()
    {
        // Two rows of four slots. For example, id 5 gives x = -7.1 + (5 % 4) * 14 / 3 ≈ -2.43, and
        // y = 2 - (5 / 4) * 4 = -2, using integer division for the row.
        for (int id = 0; id < 8; id++)
        {
            float x = -7.1f + id % 4 * 14f / 3f, y = 2f - id / 4 * 4f;
            var details = Make("details", x, y - 1);
            Add<TextMeshPro>(details);
            Add<details>(details, new { id, placenum = Add<TextMeshPro>(Make("place", x, y + 0.8f), new { text = (id + 1).ToString() }) });
        }
        var backbutton = Make("backbutton", 0, -5);
        Add<SpriteRenderer>(backbutton);
        Add<Collider2D>(backbutton, new { size = new Vector2(4, 1), isTrigger = true });
        Add<backbutton>(backbutton);
    }

    static GameObject Make(string name, float x, float y, Transform parent = null, string tag = "Untagged")
    {
        var o = new GameObject(name) { tag = tag };
        // Parent is set before position, so x and y are world coordinates and the setter stores
        // the offset from the parent.
        o.transform.parent = parent;
        o.transform.position = new Vector3(x, y);
        return o;
    }

    /// <summary>Adds a component with the serialized values that the engine would bind, named as its fields.</summary>
    static T Add<T>(GameObject o, object values = null) where T : Component, new()
    {
        // Copies each property of the anonymous object into the field of the same name on T,
        // public or private. If T has no such field, GetField returns null and SetValue throws; a
        // value of the wrong type also throws.
        var component = o.AddComponent<T>();
        foreach (var value in values?.GetType().GetProperties() ?? [])
            typeof(T).GetField(value.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(component, value.GetValue(values));
        return component;
    }
}
