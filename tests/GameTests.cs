/*
 * Drives the whole game headlessly by feeding typed command lines to Program.Run with a fixed seed
 * and checking the text screens it prints. Because the game keeps its state in statics, each run
 * first resets every writable static field by reflection, and tests run one at a time. The command
 * strings build on one another: Tutorial gets two keyboard players into the tutorial, Maingame
 * continues into the round, and Steal continues to a dash that ends it. The helpers pull sprite
 * positions out of the screen text and read private fields of the live components.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test drives the start with the commands a user types and reads the screens it prints.</summary>
public class GameTests
{
    // Two keyboard players join, then both circle on the play button until the tutorial shows (about 3.7 s).
    const string Tutorial = "wait 0.1\npress keyboard a\nrelease keyboard a\npress keyboard leftArrow\nrelease keyboard leftArrow\n"
        + "wait 0.6\npress keyboard a\npress keyboard leftArrow\nwait 1\nwait 2";
    // The first player steers down into the continue button; "maingame" is loaded at 5.8 s, its music starts at 7.16 s.
    const string Maingame = Tutorial + "\nrelease keyboard a\nwait 2.1\nrelease keyboard leftArrow";
    // With seed 3 the two groups still touch after the drop: the first player's dash takes the second's four
    // avatars, which ends the round before 29.7 s and loads "endscreen" 2 s later.
    const string Steal = Maingame + "\nwait 23.3\npress keyboard w\nrelease keyboard w\nwait 0.6\nwait 3.9";

    /// <summary>Runs the start from static state as a new process has it; returns the screens, the last one with the
    /// lines printed at quit.</summary>
    static string[] Play(int seed, params string[] commands)
    {
        // Every static goes back to an empty collection, zero or null; then the few that start otherwise.
        foreach (var field in typeof(Program).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters)
            .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)).Where(f => !f.IsLiteral && !f.IsInitOnly))
            field.SetValue(null, field.FieldType.IsValueType || field.FieldType.GetConstructor(System.Type.EmptyTypes) != null
                ? System.Activator.CreateInstance(field.FieldType) : null);
        // The reset above leaves numeric statics at zero, so the run's starting values are set
        // again here; a time scale other than one would change how far each wait advances the
        // game.
        Time.timeScale = 1;
        // Eight colour indices; each join takes one, so three joins leave 5 and a removal gives
        // one back.
        manager.colorsavailable = new() { 0, 1, 2, 3, 4, 5, 6, 7 };
        // This is 65.455 seconds, which the round timer shows as 1:05 once the music starts.
        manager.secondsinround = 75.455f - 10;
        manager.showtutorial = true;
        // Everything the run prints goes into this writer and is read only after Program.Run
        // returns.
        var screen = new StringWriter();
        Program.Run(new StringReader(string.Join("\n", commands)), screen, seed.ToString());
        // Splitting on the "== " marker yields one entry per screen, each starting with the text
        // after the marker, such as "Menu" or "maingame"; RemoveEmptyEntries drops the empty piece
        // before a leading marker.
        return screen.ToString().Split("== ", System.StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>The positions of the sprites on a screen whose path starts with the prefix, in the order of the screen.</summary>
    static (float x, float y)[] Sprites(string screen, string prefix = "player/ppl/sprite") =>
        Regex.Matches(screen, "^" + prefix + @" \((\S+), (\S+)\)", RegexOptions.Multiline)
            .Select(m => (float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture)))
            .ToArray();

    /// <summary>
    /// Reads a non-public instance field by exact name from the object's runtime type; an unknown
    /// name makes GetField return null and the GetValue call then throws.
    /// </summary>
    static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);

    /// <summary>
    /// Players come back in PlayerInput.all order, which the tests treat as join order.
    /// </summary>
    static player[] Players() => PlayerInput.all.Select(p => p.GetComponent<player>()).ToArray();

    [Fact]
    public void RanksByFollowersThenLaterDeathThenKillsPerDeathThenKills()
    {
        // playerdata takes kills and deaths first, then the follower count, colour and time of
        // death, with the named GameObject last.
        playerdata Data(string name, int people, float death, int kills, int deaths) =>
            new playerdata(kills, deaths, 0, people, Color.white, death, new GameObject(name));
        // A wins on followers and C on the later death (40 against 30). The expected order then
        // puts B (5 kills per death) before F (3 kills, no deaths), then D (2.5) and E (2).
        manager.data = new() { Data("D", 0, 30, 5, 2), Data("E", 0, 30, 6, 3), Data("F", 0, 30, 3, 0), Data("B", 0, 30, 5, 1), Data("C", 0, 40, 0, 1), Data("A", 2, -1, 0, 0) };
        manager.sortplayers();
        Assert.Equal("ACBFED", string.Concat(manager.data.Select(d => d.obj.name)));
    }

    [Fact]
    public void JoinTakesAColourAndPairsEachGamepadAndKeyboardSchemeOnce()
    {
        // Pressing d after a is the same keyboard scheme again and must not add a player. The
        // second gamepad press and buttonEast come after it has joined.
        var screens = Play(1, "wait 0.1", "press keyboard a", "release keyboard a", "wait 0.05", "press keyboard d", "release keyboard d",
            "press keyboard leftArrow", "release keyboard leftArrow", "wait 0.05", "press gamepad1 buttonSouth", "release gamepad1 buttonSouth",
            "press gamepad1 buttonSouth", "press gamepad1 buttonEast", "wait 0.05");
        // The label reads players on the play button over players joined, so only the second
        // number grows here.
        Assert.Contains("label (0.00, 3.50) \"0/1\"", screens[1]);
        Assert.Contains("label (0.00, 3.50) \"0/2\"", screens[2]);
        Assert.Contains("label (0.00, 3.50) \"0/3\"", screens[3]);
        Assert.Equal(new[] { "Keyboard1", "Keyboard2", "Controller" }, PlayerInput.all.Select(p => p.currentControlScheme));
        Assert.Equal(3, Players().Select(p => p.playercolor).Distinct().Count());
        // Three joins took three distinct colours out of eight.
        Assert.Equal(5, manager.colorsavailable.Count);
        // Until the drop an avatar starts on layer 3, where it passes the others.
        Assert.All(Players(), p => Assert.Equal(3, p.transform.GetChild(0).gameObject.layer));
        // The gamepad joined with the dash button, so it dashed at once.
        Assert.Contains("scale (1.50, 1.50)", screens[3]);
        Assert.Contains("gamepad1 motors 0.24 0.71", screens[3]);
    }

    [Fact]
    public void NoOneJoinsWhileTheTutorialShowsOrOutsideTheMenu()
    {
        // Gamepad1 presses while the tutorial shows; gamepad2 presses after "maingame" is loaded.
        // Neither may join.
        Play(1, Tutorial, "press gamepad1 buttonSouth", "release gamepad1 buttonSouth", "release keyboard a", "wait 2.1",
            "press gamepad2 buttonSouth", "wait 0.1");
        Assert.Equal(1, manager.sceneID);
        Assert.Equal(2, PlayerInput.all.Count);
    }

    [Fact]
    public void TurnKeysAndStickSteerAndADashIsRefusedUntilItsCooldownEnds()
    {
        // The gamepad joins first and the keyboard second, holding its turn key a. Then the
        // gamepad dashes again within its cooldown and pushes its stick right.
        var screens = Play(1, "wait 0.1", "press gamepad1 buttonSouth", "release gamepad1 buttonSouth", "press keyboard a", "release keyboard a",
            "press keyboard a", "wait 0.5", "press gamepad1 buttonSouth", "release gamepad1 buttonSouth", "stick gamepad1 leftStick 1 0",
            "wait 0.3", "wait 0.3");
        Assert.Contains("gamepad1 motors 0.13 0.38", screens[1]);
        Assert.Contains("scale (1.38, 1.38)", screens[1]);
        // Index 1 is the keyboard player, which has turned far enough left to pass x = -0.5.
        Assert.True(Sprites(screens[1])[1].x < -0.5);
        // The second press came within the cooldown: the rumble keeps falling rather than starting again.
        Assert.Contains("gamepad1 motors 0.05 0.15", screens[2]);
        // The gamepad player, index 0, has moved right under the stick.
        Assert.True(Sprites(screens[2])[0].x > 0.2);
        Assert.Contains("gamepad1 motors 0.00 0.00", screens[3]);
        // After the cooldown no avatar keeps a dash scale above 1.
        Assert.DoesNotContain("scale (1.", screens[3]);
    }

    [Fact]
    public void SteeringIntoTheRemoveButtonRemovesThePlayer()
    {
        // With this order leftArrow becomes the first player, using Keyboard2. Keyboard1 then
        // holds a for one second and steers into the remove button.
        var screens = Play(3, "wait 0.1", "press keyboard leftArrow", "release keyboard leftArrow", "press keyboard a", "release keyboard a",
            "press keyboard a", "wait 1", "release keyboard a", "wait 0.5", "wait 0.5");
        Assert.Contains("label (0.00, 3.50) \"1/2\"", screens[1]);
        Assert.Contains("label (0.00, 3.50) \"0/1\"", screens[2]);
        Assert.Single(Sprites(screens[2]));
        // The remove button's line in this colour is missing from the screen right after the
        // removal and is back on the next screen.
        Assert.DoesNotContain("removebutton (0.00, -3.00) #CC3333FF", screens[2]);
        Assert.Contains("removebutton (0.00, -3.00) #CC3333FF", screens[3]);
        // Two joins took two colours, and the removal returned one: 8 - 2 + 1 = 7.
        Assert.Equal(7, manager.colorsavailable.Count);
        Assert.Equal("Keyboard2", PlayerInput.all.Single().currentControlScheme);
    }

    [Fact]
    public void EveryPlayerOnThePlayButtonStartsTheTransitionToTheTutorial()
    {
        var screens = Play(1, Tutorial);
        // The label turns white only when every joined player is on the button.
        Assert.Contains("label (0.00, 3.50) \"2/2\" #FFFFFFFF", screens[1]);
        Assert.Contains("transition (0.00, -5.50) scale (21.00, 1.14)", screens[2]);
        Assert.Contains("instructions/continuebutton", screens[3]);
        Assert.DoesNotContain("removebutton", screens[3]);

        // One of two leaving the button stops it; one player alone never starts it.
        screens = Play(1, Tutorial.Replace("wait 1\nwait 2", "wait 0.5\nrelease keyboard leftArrow\nwait 1.5"));
        // One player is still on the button, so the label is red and the transition bar has shrunk
        // back to zero height.
        Assert.Contains("label (0.00, 3.50) \"1/2\" #FF4C4CFF", screens[3]);
        Assert.Contains("transition (0.00, -5.50) scale (21.00, 0.00)", screens[3]);
        screens = Play(1, "wait 0.1", "press keyboard a", "release keyboard a", "wait 1");
        Assert.Contains("label (0.00, 3.50) \"1/1\" #FF4C4CFF", screens[1]);
        Assert.Contains("transition (0.00, -5.50) scale (21.00, 0.00)", screens[1]);
    }

    [Fact]
    public void TouchingContinueFadesOutAndLoadsTheRound()
    {
        // After the keyboard a key is released, the first player steers down into the continue
        // button.
        var screens = Play(1, Tutorial, "release keyboard a", "wait 1.5", "wait 0.6");
        Assert.StartsWith("Menu", screens[4]);
        // The alpha's first hex digit must be 1 to E, for instance 0x80. The screen is neither
        // clear nor fully black, so the fade is still under way.
        Assert.Matches("blackscreen \\(0.00, 0.00\\) #000000[1-9A-E]", screens[4]);
        Assert.StartsWith("maingame", screens[5]);
        // The tutorial is shown once; later returns to the menu go straight to the round.
        Assert.False(manager.showtutorial);
    }

    [Fact]
    public void TheCountInHoldsTheGameOnTheCowbellThenStartsTheMusic()
    {
        var screens = Play(1, Maingame, "wait 0.2", "wait 0.3", "wait 0.4", "wait 0.3", "wait 0.5");
        // Screens 5 to 8 each show one count-in number, counting down from 4.
        Assert.Equal(new[] { "4", "3", "2", "1" }, screens[5..9].Select(s => Regex.Match(s, "gamestarter .* \"(.)\"").Groups[1].Value));
        // Every avatar stays at the origin until the count-in ends.
        Assert.All(Sprites(screens[8]), p => Assert.Equal((0f, 0f), p));
        Assert.DoesNotContain("gamestarter", screens[9]);
        Assert.Contains("timer (0.00, 5.50) \"1:05\"", screens[9]);
        // Once the music starts the avatars move, and every one is above y = 0.5 by this screen.
        Assert.All(Sprites(screens[9]), p => Assert.True(p.y > 0.5));
    }

    [Fact]
    public void CrittersArriveOnTheBeatUntil21SecondsAndLeaveAfter43()
    {
        // Music times 9.9, 29.9 and 44.9: two players get a critter every four beats, 16 in all.
        var screens = Play(1, Maingame, "wait 12.1", "wait 20", "wait 15");
        // The pattern matches both the players' and the spawner's critters: 8 critters plus the 2
        // player sprites.
        Assert.Equal(8 + 2, Sprites(screens[5], @"\S+/ppl/sprite").Length);
        Assert.Equal(16 + 2, Sprites(screens[6], @"\S+/ppl/sprite").Length);
        // By 44.9 s of music no critter is left with the spawner.
        Assert.Empty(Sprites(screens[7], "pplspawner/ppl/sprite"));
    }

    [Fact]
    public void TouchingACritterCapturesItAndSlowsTheGroup()
    {
        var screens = Play(1, Maingame, "wait 15");
        var players = Players();
        // The second player has touched at least one critter within 15 s.
        Assert.True(Field<int>(players[1], "captures") > 0);
        foreach (var p in players)
        {
            int people = Field<int>(p, "people");
            var group = p.transform.Cast<Transform>().Select(t => t.GetComponent<Roamer>()).ToArray();
            Assert.Equal(people, group.Length);
            // Each follower's speed falls by half a unit per group member; a group of 4 moves at 5
            // - 4 * 0.5 = 3.
            Assert.All(group, r => Assert.Equal(5 - people * 0.5f, Field<float>(r, "truevel")));
            Assert.All(group, r => Assert.Equal(p.playercolor, Field<SpriteRenderer>(r, "sprite").color));
        }
        Assert.True(Sprites(screens[5]).Length > 2);
    }

    [Fact]
    public void ADashAfterTheDropTakesATouchingRivalAndEliminatesIt()
    {
        // Seed 3 fixes where the critters come from, and so whether the two groups touch at the
        // dash.
        var screens = Play(3, Steal);
        Assert.Contains("gameender (0.00, 2.00) \"Finish!\"", screens[6]);
        Assert.Equal(1, manager.players);
        // No marker is raised, because the round ends as soon as one player is left.
        Assert.DoesNotContain("rip", screens[6]);
        Assert.StartsWith("endscreen", screens[7]);
        Assert.Contains("details (-7.10, 1.00) \"# - 10, KDR - 4:0,\\nLast One Standing!\"", screens[7]);
        // The loser's line reports how long it survived instead of a last-standing note.
        Assert.Contains("details (-2.43, 1.00) \"# - 0, KDR - 0:4,\\nSeconds Survived - 22.40\"", screens[7]);
    }

    [Fact]
    public void BeforeTheDropOrAgainstADashingRivalADashTakesNothing()
    {
        // A dash by the first player ten seconds into the round comes before the drop and takes no
        // one.
        Play(3, Maingame, "wait 10", "press keyboard w", "wait 2");
        Assert.All(Players(), p => Assert.Equal(0, Field<int>(p, "kills")));
        // The second player dashes first; the first one's dash a moment later, while the rival still dashes, takes nothing.
        Play(3, Maingame, "wait 24", "press keyboard upArrow", "wait 0.1", "press keyboard w", "wait 1");
        Assert.Equal(0, Field<int>(Players()[0], "kills"));
    }

    [Fact]
    public void AnEliminationWithTwoPlayersLeftRaisesAMarkerAndTheRoundGoesOn()
    {
        // A gamepad joins with its left trigger and holds it on the play button next to the two
        // keyboards, making three players. The trigger is released once the round is loaded.
        var screens = Play(3, Maingame.Replace("press keyboard leftArrow\nrelease keyboard leftArrow",
                "press keyboard leftArrow\nrelease keyboard leftArrow\npress gamepad1 leftTrigger\nrelease gamepad1 leftTrigger")
            .Replace("press keyboard a\npress keyboard leftArrow", "press keyboard a\npress keyboard leftArrow\npress gamepad1 leftTrigger"),
            "release gamepad1 leftTrigger", "wait 23.3", "press keyboard w", "wait 0.3", "wait 0.3");
        var markers = screens[6..8].Select(s => Sprites(s, "rip").Single()).ToArray();
        // The marker sits higher on the later screen.
        Assert.True(markers[1].y > markers[0].y);
        Assert.StartsWith("maingame", screens[7]);
        Assert.Equal(2, manager.players);
        // The eliminated player's component stays but is disabled.
        Assert.Equal(1, Players().Count(p => !p.enabled));
    }

    [Fact]
    public void AvatarsReachingAnEdgeReappearInsideTheOppositeOne()
    {
        var screens = Play(1, Maingame, "wait 2.9");
        // The first two sprites are the players. 2.9 s after loading they have moved up past the
        // top edge and now sit low on the screen, between y = -5.25 and -3.5.
        Assert.All(Sprites(screens[5]).Take(2), p => Assert.InRange(p.y, -5.25f, -3.5f));
    }

    [Fact]
    public void TheCountdownAndTimerFollowTheMusic()
    {
        var screens = Play(3, Maingame, "wait 21.95", "wait 0.3", "wait 0.4", "wait 0.3", "wait 0.45", "wait 19.5", "wait 1");
        // These screens are taken 21.95, 22.25, 22.65 and 22.95 s after the round loads.
        Assert.Equal(new[] { "!", "3", "2", "1" }, screens[5..9].Select(s => Regex.Match(s, "countdown .* \"(.)\"").Groups[1].Value));
        Assert.Contains("explosion", screens[9]);
        Assert.DoesNotContain("countdown", screens[9]);
        // A second countdown has begun by the later screen.
        Assert.Matches("countdown .* \"!\"", screens[10]);
        // The timer keeps counting down, one second apart over the last two waits.
        Assert.Contains("timer (0.00, 5.50) \"0:24\"", screens[10]);
        Assert.Contains("timer (0.00, 5.50) \"0:23\"", screens[11]);
    }

    [Fact]
    public void WhenTimeRunsOutEveryoneIsRankedAndPinnedToThePodium()
    {
        // The three waits reach the round's end, the "Finish!" text, and then the end screen.
        var screens = Play(1, Maingame, "wait 67.5", "wait 1.5", "wait 2");
        Assert.Contains("gameender (0.00, 2.00) \"Finish!\"", screens[5]);
        Assert.StartsWith("endscreen", screens[6]);
        // Both players survived the whole round, about the 65.455 s set above.
        Assert.Equal(2, Regex.Matches(screens[6], "Seconds Survived - 65.47").Count);
        Assert.Equal(6, Regex.Matches(screens[6], "details \\S+ \\S+ \"\"").Count);
        Assert.Equal(new[] { "place", "place" }, Regex.Matches(screens[6], "^place", RegexOptions.Multiline).Select(m => m.Value));
        // The two avatars are placed at the first two podium x positions, the same ones the
        // details lines use.
        Assert.Equal(new[] { -7.1f, -2.43f }, Sprites(screens[6]).Select(p => p.x).Order());
        Assert.All(Sprites(screens[6]), p => Assert.InRange(p.y, 2, 2.1f));
        // On the screen after that the avatars have moved above y = 2.5.
        Assert.All(Sprites(screens[7]), p => Assert.True(p.y > 2.5));
    }

    [Fact]
    public void TheBackButtonReturnsToTheMenuForAnotherRoundThatCountsOn()
    {
        // Keyboard2 holds its turn key to reach the back button. Back in the menu both players
        // hold a key, and since the tutorial has already been seen, the round loads again.
        var screens = Play(3, Steal, "press keyboard rightArrow", "wait 1", "release keyboard rightArrow", "wait 2",
            "press keyboard a", "press keyboard leftArrow", "wait 3", "wait 70");
        Assert.StartsWith("Menu", screens[9]);
        Assert.Contains("\"2/2\"", screens[9]);
        // Both players keep their colours across the return, so 6 of 8 remain free.
        Assert.Equal(6, manager.colorsavailable.Count);
        Assert.StartsWith("maingame", screens[10]);
        Assert.StartsWith("endscreen", screens[11]);
        // The second end screen still shows the first round's kill and death counts.
        Assert.Contains("KDR - 4:0,", screens[11]);
        Assert.Contains("KDR - 0:4,", screens[11]);
    }

    [Fact]
    public void QuittingStopsTheRumble()
    {
        var screens = Play(1, "wait 0.1", "press gamepad1 buttonSouth", "wait 0.1");
        // The last screen ends with the rumble still running, followed by the zeroed motors
        // printed at quit.
        Assert.EndsWith("gamepad1 motors 0.23 0.68\ngamepad1 motors 0.00 0.00\n", screens[1]);
    }
}
