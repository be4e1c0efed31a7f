/*
 * Drives the editor through taps on world points and on drawn GUI items, then checks blocks,
 * aggregates and joints through the scene's managers. Each test builds a fresh Game and calls
 * Edit, which passes the title and the gallery, loads a toy and dismisses help, so every test
 * starts in editing on a loaded toy. TapAt projects a world point to the screen, while Tap looks a
 * name up in what the last frame drew, so a button can only be tapped after a frame has drawn it.
 * BlockAt finds a block by its exact position.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class EditTests
{
    [Fact]
    public void TapsSelectThenPlaceCubesThatJoinOneAggregate()
    {
        // Empty toy has no blocks; a first tap on the ground plane at y -1.5 only moves the
        // selector, to the cell (2, -2, 0), and places nothing.
        Game game = new Game().Edit("Empty toy");
        game.TapAt(2, -1.5f, 0);
        Assert.Equal(new Vector3(2, -2, 0), game.scene.selector.position);
        Assert.Empty(game.Blocks);
        // A second tap on the selected spot places a cube one cell up, at (2, -1, 0).
        game.TapAt(2, -1.5f, 0);
        Block first = game.BlockAt(2, -1, 0);
        Assert.NotNull(first);
        // Tapping elsewhere and then at z -0.49, the front face of the cube centred at z 0, moves
        // the selection back onto that cube instead of placing.
        game.TapAt(2, -1.5f, -3).TapAt(2, -1, -0.49f);
        Assert.Equal(first.transform.position, game.scene.selector.position);
        // A tap on the already selected face places a neighbour at z -1; it must join the first
        // cube's parent aggregate, which carries the rigidbody.
        game.TapAt(2, -1, -0.49f);
        Block second = game.BlockAt(2, -1, -1);
        Assert.NotNull(second);
        Assert.Same(first.transform.parent, second.transform.parent);
        Assert.NotNull(first.transform.parent.rigidbody);
        // A single tap toward z 40 adds a third block; only the count and a height above y -1 are
        // checked.
        game.TapAt(2, 0, 40);
        Assert.Equal(3, game.Blocks.Length);
        Assert.True(game.Blocks.Single(b => b != first && b != second).transform.position.y > -1);
    }

    [Fact]
    public void ChosenComponentsArePlacedAndJointed()
    {
        Game game = new Game().Edit("Mill");
        // Mill's cube at (0, -1, 0) belongs to the tower aggregate that the new parts must attach
        // to.
        Transform tower = game.BlockAt(0, -1, 0).transform.parent;
        // The cube-selected button shows the current type; tapping it reveals the others, and
        // wheel becomes CurrentBlock.
        game.Tap("cube-selected").Tap("wheel");
        Assert.Equal(game.scene.blocksManager.blockWheel, game.scene.blocksManager.CurrentBlock);
        // Here one tap on the face places the wheel, while the demicube and reactor below take two
        // taps, a select and a place.
        game.TapAt(0, -1, -0.49f);
        Block wheel = game.BlockAt(0, -1, -1);
        Assert.Equal(BlockType.Wheel, wheel.blockType);
        // A wheel keeps its own body: the joint sits on the wheel, ends on the tower's rigidbody
        // and leaves the Y rotation Free.
        Assert.Equal(tower.rigidbody, wheel.GetComponent<ConfigurableJoint>().connectedBody);
        Assert.Equal(ConfigurableJointMotion.Free, wheel.GetComponent<ConfigurableJoint>().angularYMotion);

        // Unlike the wheel, the demicube becomes a child of the tower aggregate.
        game.Tap("wheel-selected").Tap("demiCube");
        game.TapAt(0, 0, -0.49f).TapAt(0, 0, -0.49f);
        Assert.Same(tower, game.BlockAt(0, 0, -1).transform.parent);
        Assert.Equal(BlockType.DemiCube, game.BlockAt(0, 0, -1).blockType);

        game.Tap("demiCube-selected").Tap("reactor");
        game.TapAt(0, 1, -0.49f).TapAt(0, 1, -0.49f);
        // The reactor counts two neighbours; its joint runs the other way from the wheel's,
        // sitting on the tower body and ending on the reactor's own rigidbody, exactly once.
        Block reactor = game.BlockAt(0, 1, -1);
        Assert.Equal(BlockType.Reactor, reactor.blockType);
        Assert.Equal(2, reactor.neighbors.Count);
        Assert.Single(tower.GetComponents<ConfigurableJoint>(), j => j.connectedBody == reactor.rigidbody);
    }

    [Fact]
    public void PickedColourPaintsTheSelectedBlock()
    {
        Game game = new Game().Edit("Mill");
        Block block = game.BlockAt(0, -1, 0);
        // The colour button switches the tool to PaintBlock, and paint-selected then draws a
        // palette of 25 swatches named color or color-selected.
        game.Tap("color-selected");
        Assert.Equal(Tool.PaintBlock, game.scene.blocksManager.CurrentTool);
        game.Tap("paint-selected");
        Drawn[] palette = Player.Record.Where(d => d.text == "color" || d.text == "color-selected").ToArray();
        Assert.Equal(25, palette.Length);
        // The swatch index becomes the block's ColorIndex; the first tap selects the block and the
        // second paints it.
        game.Tap(palette[4]).TapAt(0, -1, -0.49f).TapAt(0, -1, -0.49f);
        Assert.Equal(4, block.ColorIndex);
        Assert.Equal(GUIManager.GetColor(4), block.GetComponent<Renderer>().material.color);
        // The shader follows the colour index: index 4 yields this shader, index 5 below yields
        // Diffuse.
        Assert.Equal("Mobile/Transparent/Vertex Color", block.GetComponent<Renderer>().material.shader.name);

        // With the block still selected, one tap repaints it.
        game.Tap("paint-selected").Tap(palette[5]).TapAt(0, -1, -0.49f);
        Assert.Equal(5, block.ColorIndex);
        Assert.Equal("Diffuse", block.GetComponent<Renderer>().material.shader.name);
        // The cube above keeps Mill's own index 22, so painting changes only the tapped block.
        Assert.Equal(22, game.BlockAt(0, 0, 0).ColorIndex);
    }

    [Fact]
    public void RotateTurnsDemicubeReactorAndWheel()
    {
        Game game = new Game().Edit("Devil");
        // Rotate turns the horn's up vector by a right angle, so old and new up are orthogonal,
        // and stores the new rotation as InitialRotation, which stopping play restores.
        Block horn = game.BlockAt(-1, 1, 0);
        Vector3 up = horn.transform.up;
        game.TapAt(-1, 1, -0.49f).Tap("rotate");
        Assert.Equal(0f, Vector3.Dot(up, horn.transform.up), 4);
        Assert.Equal(horn.transform.rotation, horn.InitialRotation);

        Block reactor = game.BlockAt(0, 0, -1);
        Rigidbody body = game.BlockAt(0, -1, 0).transform.parent.rigidbody;
        Vector3 thrust = reactor.transform.up;
        // The reactor stands at z -1, so its face is tapped at z -1.49; after turning, its joint
        // from the aggregate body is still present.
        game.TapAt(0, 0, -1.49f).Tap("rotate");
        Assert.Equal(0f, Vector3.Dot(thrust, reactor.transform.up), 4);
        Assert.Contains(body.GetComponents<ConfigurableJoint>(), j => j.connectedBody == reactor.rigidbody);

        game = new Game().Edit("Mill");
        // For a wheel, rotate negates memoryRelativeTorque and the sign of the z scale.
        Block wheel = game.BlockAt(1, 2, 0);
        Vector3 torque = wheel.memoryRelativeTorque;
        float mirror = wheel.transform.localScale.z;
        game.TapAt(1.1f, 2, 0).Tap("rotate");
        Assert.Equal(-torque, wheel.memoryRelativeTorque);
        Assert.Equal(-mirror, wheel.transform.localScale.z);
    }

    [Fact]
    public void DeleteRemovesTheSelectedBlockAndItsJoints()
    {
        Game game = new Game().Edit("Mill");
        Block wheel = game.BlockAt(1, 2, 0);
        // The destroyed wheel converts to false and leaves Mill's other four blocks; its joint
        // goes with it, so no Joint remains in the scene.
        game.TapAt(1.1f, 2, 0).Tap("delete");
        Assert.False(wheel);
        Assert.Null(game.BlockAt(1, 2, 0));
        Assert.Equal(4, game.Blocks.Length);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<Joint>());

        // With only a ground cell selected, below and beside the toy, delete removes nothing.
        game.TapAt(3, -1.5f, 0).Tap("delete");
        Assert.Equal(4, game.Blocks.Length);
    }

    [Fact]
    public void LostMovesTheSelectionFromBlockToBlock()
    {
        Game game = new Game().Edit("Mill");
        Vector3 first = game.scene.selector.position;
        // Each Lost? from the menu moves the selector to another block: all three positions differ
        // and the second holds a block.
        game.Tap("menu").Tap("Lost?");
        Vector3 second = game.scene.selector.position;
        game.Tap("menu").Tap("Lost?");
        Assert.NotEqual(first, second);
        Assert.NotEqual(second, game.scene.selector.position);
        Assert.NotNull(game.BlockAt(second.x, second.y, second.z));
    }

    [Fact]
    public void CubeTouchingTwoAggregatesMergesThemAndDeletingItSplitsThem()
    {
        // Magnet puts the camera in Quake mode, as the camera test shows, before any block is
        // placed.
        Game game = new Game().Edit("Empty toy").Tap("magnet");
        game.TapAt(0, -1.5f, 0).TapAt(2, -1.5f, 0).TapAt(2, -1.5f, 0);
        Block left = game.BlockAt(0, -1, 0), right = game.BlockAt(2, -1, 0);
        // The cubes at x 0 and x 2 leave a gap at x 1, so they start in separate aggregates.
        Assert.NotSame(left.transform.parent, right.transform.parent);
        // A wheel jointed to the right cube shows where its joint goes when the aggregates merge
        // and split.
        game.Tap("cube-selected").Tap("wheel").TapAt(2, -1, -0.49f);
        Block wheel = game.BlockAt(2, -1, -1);
        game.Tap("wheel-selected").Tap("cube").TapAt(1, -1.5f, 0).TapAt(1, -1.5f, 0);
        Block middle = game.BlockAt(1, -1, 0);
        // The middle cube touches both, so all three share one aggregate, the only one tagged
        // Aggregate, with mass 3 for three cubes, and the wheel's joint now ends on that body.
        Assert.Same(left.transform.parent, right.transform.parent);
        Assert.Same(left.transform.parent, middle.transform.parent);
        Assert.Single(GameObject.FindGameObjectsWithTag("Aggregate"));
        Assert.Equal(3f, left.transform.parent.rigidbody.mass);
        Assert.Equal(left.transform.parent.rigidbody, wheel.GetComponent<ConfigurableJoint>().connectedBody);

        // The middle cube is still selected; deleting it splits the aggregate in two, each with
        // its own body, and the wheel's joint follows the right cube's body.
        game.Tap("delete");
        Assert.Null(game.BlockAt(1, -1, 0));
        Assert.NotSame(left.transform.parent, right.transform.parent);
        Assert.Equal(2, GameObject.FindGameObjectsWithTag("Aggregate").Length);
        Assert.NotNull(left.transform.parent.rigidbody);
        Assert.Equal(right.transform.parent.rigidbody, wheel.GetComponent<ConfigurableJoint>().connectedBody);
    }

    [Fact]
    public void NoBlockIsPlacedWhereOneStands()
    {
        Game game = new Game().Edit("Mill").Tap("magnet");
        // A tap near the wheel at (1, 2, 0) selects the wheel's own cell, so the second tap there
        // places nothing: Mill keeps five blocks and the cube at (0, 2, 0) keeps type Base.
        game.TapAt(0.87f, 2.7f, -0.7f);
        Assert.Equal(new Vector3(1, 2, 0), game.scene.selector.position);
        game.TapAt(0.87f, 2.7f, -0.7f);
        Assert.Equal(5, game.Blocks.Length);
        Assert.Equal(BlockType.Base, game.BlockAt(0, 2, 0).blockType);
    }
}
