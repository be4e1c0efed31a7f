/*
 * Checks the menu actions, saving and loading, the camera and the ground, using the same Game
 * driver. Play is expected to turn on gravity and the remembered forces, and a tap on the status
 * bar pauses again and puts blocks back where editing left them. The save and load tests write
 * into a new folder under the temp path, named by a fresh GUID, and delete it at the end. Snapshot
 * turns blocks and joints into sorted text, so a reloaded toy can be compared with the built one
 * without sharing any objects.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests
{
    [Fact]
    public void PlayRunsTheToyAndStopPutsEveryBlockBack()
    {
        Game game = new Game().Edit("Shuttle");
        Block reactor = game.BlockAt(0, -1, 0);
        Transform column = game.BlockAt(0, 3, 0).transform.parent;
        // While editing, the Shuttle reactor has zero relative force; play gives it 40 upward and
        // switches gravity on for the column body and the reactor.
        Assert.Equal(Vector3.zero, reactor.constantForce.relativeForce);
        game.Tap("menu").Tap("play-button");
        Assert.False(BlocksManager.IsPaused());
        Assert.True(column.rigidbody.useGravity && reactor.rigidbody.useGravity);
        Assert.Equal(new Vector3(0, 40, 0), reactor.constantForce.relativeForce);

        // the stand-in simulates no physics: the toy is moved as the run would move it
        column.position = new Vector3(3, 5, 1);
        reactor.transform.position = new Vector3(3, 4, 1);
        reactor.transform.rotation = Quaternion.Euler(0, 0, 30);
        // The status bar stops play: blocks return to their edit position and InitialRotation,
        // gravity goes off and the force is zero again.
        game.Tap("status-bar");
        Assert.True(BlocksManager.IsPaused());
        Assert.NotNull(game.BlockAt(0, 3, 0));
        Assert.Equal(new Vector3(0, -1, 0), reactor.transform.position);
        Assert.Equal(reactor.InitialRotation.eulerAngles, reactor.transform.eulerAngles);
        Assert.False(column.rigidbody.useGravity);
        Assert.Equal(Vector3.zero, reactor.constantForce.relativeForce);
    }

    [Fact]
    public void SavedToyLoadsBackAfterNew()
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "myToy");
        Game game = new Game().Edit("Devil");
        string built = Snapshot(game);
        // SaveToFile takes only a path, no manager, so it writes the toy found in the scene.
        ToySerializer.SaveToFile(path);

        // New clears every block and aggregate and returns to the gallery.
        game.Tap("menu").Tap("New");
        Assert.Equal(GUIState.Gallery, game.scene.guiManager.State);
        Assert.Empty(game.Blocks);
        Assert.Empty(GameObject.FindGameObjectsWithTag("Aggregate"));

        // Dragging 300 right scrolls the gallery back to Empty toy; loading a missing path must
        // leave the toy empty without throwing.
        game.Do("drag 300 0").Tap("Empty toy").Tap("Load").Tap("help-screen-small");
        ToySerializer.LoadFromFile(path + "-missing", game.scene.blocksManager);
        Assert.Empty(game.Blocks);
        ToySerializer.LoadFromFile(path, game.scene.blocksManager);
        game.Do("move 0 0");
        Assert.Equal(built, Snapshot(game));
        Directory.Delete(Path.GetDirectoryName(path), true);
    }

    [Fact]
    public void AggregateStartingWithADemicubeKeepsItsJointThroughSaveAndLoad()
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "myToy");
        // A demicube placed first starts the aggregate; the reactor jointed to it must keep the
        // joint from that aggregate body after a save and a reload.
        Game game = new Game().Edit("Empty toy").Tap("magnet");
        game.Tap("cube-selected").Tap("demiCube").TapAt(0, -1.5f, 0);
        game.Tap("demiCube-selected").Tap("reactor").TapAt(0, -1, -0.49f);
        ToySerializer.SaveToFile(path);
        ToySerializer.LoadFromFile(path, game.scene.blocksManager);
        game.Do("move 0 0");
        Rigidbody demicube = game.BlockAt(0, -1, 0).transform.parent.rigidbody;
        Assert.Contains(demicube.GetComponents<ConfigurableJoint>(), j => j.connectedBody == game.BlockAt(0, -1, -1).rigidbody);
        Directory.Delete(Path.GetDirectoryName(path), true);
    }

    [Fact]
    public void WheelRotatedBeforePlayTurnsTheOtherWayAndIsSavedSo()
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "myToy");
        Game game = new Game().Edit("Mill");
        Block wheel = game.BlockAt(1, 2, 0);
        // Rotating the wheel before play flips its torque to -40 about Y, and the file stores that
        // value as the wheel's force, read back with SerializedToy.load.
        game.TapAt(1.1f, 2, 0).Tap("rotate").Tap("menu").Tap("play-button");
        Assert.Equal(new Vector3(0, -40, 0), wheel.constantForce.relativeTorque);
        ToySerializer.SaveToFile(path);

        ToySerializer.SerializedToy saved = new ToySerializer.SerializedToy();
        using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
        {
            saved.load(reader);
        }
        // Mill has one non-aggregable block, the wheel, so Single finds it.
        Assert.Equal(-40.0, saved.nonAggregableBlocks.Single().force.y);
        Directory.Delete(Path.GetDirectoryName(path), true);
    }

    [Fact]
    public void HelpShowsTheHelpScreenUntilATap()
    {
        // Help shows the help screen; one tap on it returns to editing with the toy unchanged.
        Game game = new Game().Edit("Mill").Tap("menu").Tap("Help!");
        Assert.Equal(GUIState.Help, game.scene.guiManager.State);
        Assert.True(game.Shows("help-screen-small"));
        game.Tap("help-screen-small");
        Assert.Equal(GUIState.InGame, game.scene.guiManager.State);
        Assert.False(game.Shows("help-screen-small"));
        Assert.Equal(5, game.Blocks.Length);
    }

    [Fact]
    public void CameraOrbitsZoomsAndSwitchesToQuake()
    {
        Game game = new Game().Edit("Mill");
        Transform camera = game.scene.cameraManager.transform;
        Vector3 target = game.scene.selector.position;
        Vector3 before = camera.position;
        // A drag orbits the camera: it moves more than a unit yet stays 10 from the selector.
        game.Do("drag 40 0");
        Assert.True(Vector3.Distance(before, camera.position) > 1);
        Assert.Equal(10f, Vector3.Distance(target, camera.position), 2);

        // pinch 100 zooms partway in, and pinch 300 stops at the nearest distance, 4.
        game.Do("pinch 100");
        float zoomed = Vector3.Distance(target, camera.position);
        Assert.InRange(zoomed, 4.01f, 9f);
        game.Do("pinch 300");
        Assert.Equal(4f, Vector3.Distance(target, camera.position), 2);
        // Selecting a point resets the distance to 10, after zooming in as well as after zooming
        // out past 10.5.
        game.TapAt(0, 0, 0);
        Assert.Equal(10f, Vector3.Distance(game.scene.selector.position, camera.position), 1);
        game.Do("pinch -300");
        Assert.True(Vector3.Distance(game.scene.selector.position, camera.position) > 10.5f);
        game.TapAt(0, -1, 0);
        Assert.Equal(10f, Vector3.Distance(game.scene.selector.position, camera.position), 1);

        // Magnet switches to Quake mode: look turns the view, move 0 1 goes more than 5 units
        // along the old forward, and camera returns to orbiting.
        game.Tap("magnet");
        Assert.Equal(CameraMode.Quake, game.scene.cameraManager.Mode);
        Assert.Equal(5, game.Blocks.Length);
        Vector3 forward = camera.forward;
        game.Do("look 100 0");
        Assert.True(Vector3.Dot(forward, camera.forward) < 0.98f);
        before = camera.position;
        forward = camera.forward;
        game.Do("move 0 1");
        Assert.True(Vector3.Dot(camera.position - before, forward) > 5);
        game.Tap("camera");
        Assert.Equal(CameraMode.Orbital, game.scene.cameraManager.Mode);
    }

    [Fact]
    public void GroundIsFiveByFiveTilesUnderTheToy()
    {
        // Without Edit, the ground already holds 25 tiles at y -1.5, spaced 20 apart from -40 to
        // 40 on both x and z.
        Game game = new Game();
        Transform[] tiles = game.scene.worldManager.tilesParent.Cast<Transform>().ToArray();
        Assert.Equal(25, tiles.Length);
        Assert.All(tiles, t => Assert.Equal(-1.5f, t.position.y));
        Assert.Equal(new[] { -40f, -20f, 0f, 20f, 40f }, tiles.Select(t => t.position.x).Distinct().OrderBy(x => x));
        Assert.Equal(new[] { -40f, -20f, 0f, 20f, 40f }, tiles.Select(t => t.position.z).Distinct().OrderBy(z => z));
    }

    // every block: its type, place, colour and remembered force; every joint: what it holds and what it leads to
    private static string Snapshot(Game game)
    {
        // Sorting the lines makes the text independent of dictionary and scene order.
        return string.Join("\n", game.Blocks.Select(b => b.blockType + " " + b.transform.position + " " + b.ColorIndex + " " + b.memoryRelativeForce + b.memoryRelativeTorque)
            .Concat(UnityEngine.Object.FindObjectsOfType<Joint>().Select(j => Name(j.rigidbody) + "->" + Name(j.connectedBody)))
            .OrderBy(line => line));
    }

    private static string Name(Rigidbody body)
    {
        // A joint's body belongs to a block or to an aggregate whose blocks are children; an
        // aggregate is named after the first child block found.
        Block block = body.GetComponent<Block>() ?? body.GetComponentInChildren<Block>();
        return (body.GetComponent<Block>() ? "" : "aggregate of ") + block.blockType + block.transform.position;
    }
}
