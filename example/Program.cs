/*
 * Reads commands from standard input, turns each into a run of synthetic frames passed to
 * Player.Frame, and prints a text picture of the scene after each one. Run parses a command and
 * checks its name against how many values it has. It then sends frames of touches, or of mouse
 * buttons and axes, and calls Settle for 60 empty frames so the printed state has come to rest.
 * Print reads the Scene's managers and Player.Record, and uses ToScreen and Body to give each
 * block its screen position, aggregate and joints.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

// The host's part: hands the player's input to the game a line at a time and prints the screen after each.
public static class Program
{
    /// <summary>
    /// Number of frames that a drag, pinch, look or move is spread over; for example, drag 100 0
    /// moves the finger 5 pixels a frame.
    /// </summary>
    private const int Steps = 20;
    /// <summary>
    /// Empty frames run at startup and after each command, before the screen is printed.
    /// </summary>
    private const int SettleFrames = 60;

    public static void Main()
    {
        Scene scene = new Scene();
        Settle();
        Console.Write(Print(scene));
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Blank lines are skipped without being echoed, so Run never gets an empty command
            // from here.
            if (line.Trim().Length == 0)
            {
                continue;
            }
            Console.WriteLine("> " + line.Trim());
            // A rejected command prints the usage line instead of the screen, and no frame has run
            // for it.
            Console.Write(Run(scene, line) ? Print(scene) : "commands: tap X Y, drag DX DY, pinch D, look DX DY, move H V\n");
        }
    }

    // runs one command, then the frames until the screen settles; false when the command is unknown or a value is no number
    public static bool Run(Scene scene, string command)
    {
        string[] words = command.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        float[] args = new float[words.Length - 1];
        for (int i = 0; i < args.Length; i++)
        {
            // Invariant culture makes "1.5" parse whatever the machine's locale; the first value
            // that is not a number rejects the command before any frame runs.
            if (!float.TryParse(words[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out args[i]))
            {
                return false;
            }
        }
        int height = Screen.height;
        Vector2 centre = new Vector2(Screen.width / 2, height / 2);
        // The key joins the name and the value count, so "tap 5" or "tap 1 2 3" falls to default
        // and is rejected.
        switch (words[0] + "/" + args.Length)
        {
            case "tap/2":
                // Tap Y is given from the top, as Print shows it, and is flipped here: with a
                // height of 600, tap 100 50 lands at (100, 550).
                Vector2 at = new Vector2(args[0], height - args[1]);
                Fingers(Finger(at, Vector2.zero, TouchPhase.Began));
                Fingers(Finger(at, Vector2.zero, TouchPhase.Ended));
                break;
            case "drag/2":
                // DY counts downward in the command, so it is negated; each Moved touch reports
                // this per-frame step as its delta.
                Vector2 step = new Vector2(args[0] / Steps, -args[1] / Steps);
                Fingers(Finger(centre, Vector2.zero, TouchPhase.Began));
                for (int i = 1; i <= Steps; i++)
                {
                    Fingers(Finger(new Vector2(centre.x + i * step.x, centre.y + i * step.y), step, TouchPhase.Moved));
                }
                // The end point is computed from the whole distance, not by adding steps, so it
                // lands exactly on centre plus the drag.
                Fingers(Finger(new Vector2(centre.x + args[0], centre.y - args[1]), Vector2.zero, TouchPhase.Ended));
                break;
            case "pinch/1":
                // Frame 0 is Began, frames 1 to 20 are Moved and frame 21 is Ended. The two
                // fingers start 150 pixels either side of the centre, and their gap grows by D in
                // total: pinch 100 ends 400 apart instead of 300. Math.Min keeps the Ended frame
                // at the last Moved spot.
                for (int i = 0; i <= Steps + 1; i++)
                {
                    float half = 150f + args[0] / 2 * Math.Min(i, Steps) / Steps;
                    TouchPhase phase = i == 0 ? TouchPhase.Began : i > Steps ? TouchPhase.Ended : TouchPhase.Moved;
                    Fingers(Finger(new Vector2(centre.x - half, centre.y), Vector2.zero, phase), Finger(new Vector2(centre.x + half, centre.y), Vector2.zero, phase));
                }
                break;
            case "look/2":
                for (int i = 0; i < Steps; i++)
                {
                    // Holds the right button and spreads the look over 20 frames scaled by 0.1:
                    // look 100 0 gives Mouse X 0.5 per frame. DY is negated, as in drag.
                    Frame(new FrameInput { rightButton = true, axes = { ["Mouse X"] = args[0] / Steps * 0.1f, ["Mouse Y"] = -args[1] / Steps * 0.1f } });
                }
                break;
            case "move/2":
                for (int i = 0; i < Steps; i++)
                {
                    // Axis values are clamped to -1 to 1 and held for all 20 frames.
                    Frame(new FrameInput { axes = { ["Horizontal"] = Mathf.Clamp(args[0], -1f, 1f), ["Vertical"] = Mathf.Clamp(args[1], -1f, 1f) } });
                }
                break;
            default:
                return false;
        }
        Settle();
        return true;
    }

    private static Touch Finger(Vector2 position, Vector2 delta, TouchPhase phase)
    {
        return new Touch { position = position, deltaPosition = delta, phase = phase };
    }

    private static void Fingers(params Touch[] touches)
    {
        Frame(new FrameInput { touches = touches });
    }

    private static void Frame(FrameInput input)
    {
        Player.Frame(input);
    }

    private static void Settle()
    {
        for (int i = 0; i < SettleFrames; i++)
        {
            Frame(new FrameInput());
        }
    }

    // the screen: the game's state, what the GUI drew, the selector and every block
    public static string Print(Scene scene)
    {
        // One header line with the state, then one line for each recorded GUI control, the
        // selector, each live block sorted by id, and each object tagged Aggregate.
        BlocksManager blocks = scene.blocksManager;
        StringBuilder screen = new StringBuilder();
        screen.AppendFormat("{0} | {1} | camera {2} at {3} rotation {4} | tool {5} | component {6} | colour {7}\n",
            scene.guiManager.State, BlocksManager.IsPaused() ? "paused" : "playing", scene.cameraManager.Mode, scene.cameraManager.transform.position,
            scene.cameraManager.transform.eulerAngles, blocks.CurrentTool, blocks.CurrentBlock.name, blocks.CurrentColorIndex);
        foreach (Drawn drawn in Player.Record)
        {
            screen.AppendLine("  " + drawn);
        }
        screen.AppendLine("selector " + scene.selector.position + " top at screen " + ToScreen(scene, scene.selector.position + Vector3.up * 0.5f));
        // Where(b => b) uses Object's bool conversion, so null or destroyed blocks are left out.
        // Sorting by id keeps the output order stable.
        foreach (Block block in blocks.toyBlocks.Values.Where(b => b).OrderBy(b => b.BlockId))
        {
            Transform parent = block.transform.parent;
            // A parent is shown by its instance id so the block can be matched to the aggregate
            // line printed after it.
            screen.AppendFormat("  block #{0} {1} {2} rotation {3} at screen {4} colour {5}{6}{7}\n", block.BlockId, block.blockType, block.transform.position,
                block.transform.eulerAngles, ToScreen(scene, block.transform.position), block.ColorIndex, parent ? " aggregate @" + parent.gameObject.GetInstanceID() : "", Body(block.gameObject));
        }
        foreach (GameObject aggregate in GameObject.FindGameObjectsWithTag("Aggregate"))
        {
            screen.AppendFormat("  aggregate @{0}{1}\n", aggregate.GetInstanceID(), Body(aggregate));
        }
        return screen.ToString();
    }

    // where a point of the world shows on the screen, measured from the top left as a tap is
    public static Vector2 ToScreen(Scene scene, Vector3 world)
    {
        Transform camera = scene.cameraManager.transform;
        // Moves the point into camera space, then divides by depth and the half-angle tangent to
        // get -1 to 1 on each axis. X is also divided by the aspect ratio. Y is flipped so 0 is
        // the top. A point straight ahead maps to (width/2, height/2).
        Vector3 view = Quaternion.Inverse(camera.rotation) * (world - camera.position);
        // The field of view is taken as the vertical angle in degrees, and is halved and turned
        // into radians.
        float tan = Mathf.Tan(scene.cameraManager.GetComponent<Camera>().fieldOfView * 0.5f * Mathf.Deg2Rad);
        float width = Screen.width, height = Screen.height;
        return new Vector2((view.x / (view.z * tan * width / height) + 1f) * width / 2, (1f - view.y / (view.z * tan)) * height / 2);
    }

    // the object's gravity and force, and where its joints lead: a block by its id, an aggregate by its object's id
    private static string Body(GameObject from)
    {
        // Gravity is listed only when a rigidbody has it on, and a force only when a ConstantForce
        // exists. Only joints with a connected body are listed: as #id when it carries a Block,
        // else as @instance id.
        StringBuilder joints = new StringBuilder();
        if (from.rigidbody)
        {
            joints.Append(from.rigidbody.useGravity ? " gravity" : "");
        }
        if (from.constantForce)
        {
            joints.Append(" force " + from.constantForce.relativeForce + " torque " + from.constantForce.relativeTorque);
        }
        foreach (Joint joint in from.GetComponents<Joint>().Where(j => j.connectedBody))
        {
            Block other = joint.connectedBody.GetComponent<Block>();
            joints.Append(other ? " joint->#" + other.BlockId : " joint->@" + joint.connectedBody.gameObject.GetInstanceID());
        }
        return joints.ToString();
    }
}
