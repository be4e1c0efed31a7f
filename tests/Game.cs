using System;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A game started as the example starts it, played through the example's commands.
public class Game
{
    public Scene scene = new Scene();

    public Game()
    {
        // A zero move runs the scene once without changing it, filling Player.Record before the
        // first Tap; its result is not checked.
        Program.Run(scene, "move 0 0");
    }

    public Game Do(params string[] commands)
    {
        foreach (string command in commands)
        {
            // A rejected command fails the test at once.
            Assert.True(Program.Run(scene, command));
        }
        return this;
    }

    // taps the middle of what the screen shows under that text or texture name
    public Game Tap(string text)
    {
        return Tap(Player.Record.First(d => d.text == text));
    }

    public Game Tap(Drawn drawn)
    {
        // Invariant format keeps a '.' decimal point in any culture; a rect at (100, 50) sized 40
        // by 20 is tapped at 120 60.
        return Do(FormattableString.Invariant($"tap {drawn.rect.x + drawn.rect.width / 2} {drawn.rect.y + drawn.rect.height / 2}"));
    }

    // taps where that point of the world shows on the screen
    public Game TapAt(float x, float y, float z)
    {
        Vector2 point = Program.ToScreen(scene, new Vector3(x, y, z));
        return Do(FormattableString.Invariant($"tap {point.x} {point.y}"));
    }

    public Block BlockAt(float x, float y, float z)
    {
        return Blocks.FirstOrDefault(b => b.transform.position == new Vector3(x, y, z));
    }

    public Block[] Blocks
    {
        // Unity's bool test drops destroyed blocks left in the dictionary.
        get { return scene.blocksManager.toyBlocks.Values.Where(b => b).ToArray(); }
    }

    public bool Shows(string text)
    {
        return Player.Record.Any(d => d.text == text);
    }

    // from the title into editing the toy of that gallery entry
    public Game Edit(string toy)
    {
        Tap("Tap to Start");
        if (!Shows(toy))
        {
            Do("drag -300 0");
        }
        return Tap(toy).Tap("Load").Tap("help-screen-small");
    }
}
