using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    /// <summary>Runs the start on the commands as a user types them, each run from fresh static state.</summary>
    static string Play(params string[] commands)
    {
        foreach (var type in typeof(Program).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
            type.TypeInitializer?.Invoke(null, null);
        var screen = new StringWriter();
        Program.Run(new StringReader(string.Join("\n", commands)), screen, "1");
        return screen.ToString();
    }

    [Fact]
    public void RanksByFollowersThenLaterDeathThenKillsPerDeathThenKills()
    {
        playerdata Data(string name, int people, float death, int kills, int deaths) =>
            new playerdata(kills, deaths, 0, people, Color.white, death, new GameObject(name));
        manager.data = new() { Data("D", 0, 30, 5, 2), Data("E", 0, 30, 6, 3), Data("F", 0, 30, 3, 0), Data("B", 0, 30, 5, 1), Data("C", 0, 40, 0, 1), Data("A", 2, -1, 0, 0) };
        manager.sortplayers();
        Assert.Equal("ACBFED", string.Concat(manager.data.Select(d => d.obj.name)));
    }

    [Fact]
    public void StartsInTheMenu()
    {
        Assert.StartsWith("== Menu at 1.00\n", Play("wait 1"));
    }
}
