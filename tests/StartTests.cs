/*
 * Follows the way from the title to editing: a tap on the title opens the gallery, choosing a toy
 * and Load shows the help screen, and a tap on help starts editing, paused, with the selector on a
 * block.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void TitleOpensTheGallery()
    {
        Game game = new Game();
        Assert.True(game.Shows("Tap to Start"));
        // Run answers false for a tap whose coordinate does not parse as a number; the letters O
        // stand where digits belong.
        Assert.False(Program.Run(game.scene, "tap 4OO 240"));
        game.Tap("Tap to Start");
        Assert.Equal(GUIState.Gallery, game.scene.guiManager.State);
        Assert.True(game.Shows("Select a toy") && game.Shows("Empty toy") && game.Shows("Copter"));
        // Devil lies beyond the first gallery page; dragging 300 left scrolls to it.
        game.Do("drag -300 0");
        Assert.True(game.Shows("Devil"));
    }

    [Fact]
    public void GalleryLoadsTheChosenToyAndShowsHelp()
    {
        Game game = new Game().Tap("Tap to Start").Tap("Truck").Tap("Load");
        Assert.Equal(GUIState.Help, game.scene.guiManager.State);
        Assert.True(game.Shows("help-screen-small"));
        Assert.Equal(8, game.Blocks.Count(b => b.blockType == BlockType.Base));
        Block[] wheels = game.Blocks.Where(b => b.blockType == BlockType.Wheel).ToArray();
        Assert.Equal(4, wheels.Length);
        // Every Truck wheel's joint ends on the body of the aggregate holding (-1, -1, 0).
        Assert.All(wheels, w => Assert.Equal(game.BlockAt(-1, -1, 0).transform.parent.rigidbody, w.GetComponent<Joint>().connectedBody));
    }

    [Fact]
    public void EmptyToyLoadsNoBlock()
    {
        Game game = new Game().Tap("Tap to Start").Tap("Empty toy").Tap("Load");
        Assert.Equal(GUIState.Help, game.scene.guiManager.State);
        Assert.Empty(game.Blocks);
    }

    [Fact]
    public void TapOnHelpStartsEditingOnABlock()
    {
        Game game = new Game().Edit("Shuttle");
        Assert.Equal(GUIState.InGame, game.scene.guiManager.State);
        Assert.True(BlocksManager.IsPaused());
        Assert.NotNull(game.BlockAt(game.scene.selector.position.x, game.scene.selector.position.y, game.scene.selector.position.z));
        Assert.True(game.Shows("menu"));
    }
}
