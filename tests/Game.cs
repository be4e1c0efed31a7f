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
        Program.Run(scene, "move 0 0");
    }

    public Game Do(params string[] commands)
    {
        foreach (string command in commands)
        {
            Assert.True(Program.Run(scene, command));
        }
        return this;
    }

    // taps the middle of what the screen shows under that text or texture name
    public Game Tap(string text)
    {
        Rect rect = Player.Screen.First(d => d.text == text).rect;
        return Do("tap " + (rect.x + rect.width / 2) + " " + (rect.y + rect.height / 2));
    }

    public bool Shows(string text)
    {
        return Player.Screen.Any(d => d.text == text);
    }

    // from the title into editing the toy of that gallery entry
    public Game Edit(string toy)
    {
        return Tap("Tap to Start").Tap(toy).Tap("Load").Do("tap 400 200");
    }
}
