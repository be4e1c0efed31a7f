/*
 * Builds in code the game's objects and wires their references: a selector with three child
 * renderers, a main camera carrying CameraManagement that follows the selector, a BlocksManager
 * holding four block prefabs, a GUIManager, a WorldManager with a ground-plane template, and an
 * iAd object. Player.NewScene(800, 480) runs before any object is made. The managers refer to one
 * another, so each is created first and then given its references.
 */
using System.Linq;
using UnityEngine;

// The host's part: builds in code the scene that Unity would load from the scene file.
public class Scene
{
    public BlocksManager blocksManager;
    public GUIManager guiManager;
    public CameraManagement cameraManager;
    public WorldManager worldManager;
    public Transform selector;

    public Scene()
    {
        Player.NewScene(800, 480);

        selector = new GameObject("Selector").transform;
        foreach (string name in new[] { "Cube-selector", "Demicube-selector", "Wheel-selector" })
        {
            GameObject child = new GameObject(name);
            child.AddComponent<Renderer>();
            child.transform.parent = selector;
        }

        GameObject camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.transform.rotation = Quaternion.Euler(30f, 0f, 0f);
        // The camera sits ten units back along its own view axis from (0, -2, 0): rotating (0, 0,
        // -10) by 30° about x gives about (0, 5, -8.66), so the camera ends up near (0, 3, -8.66)
        // looking down at that point.
        camera.transform.position = new Vector3(0f, -2f, 0f) + camera.transform.rotation * new Vector3(0f, 0f, -10f);
        cameraManager = camera.AddComponent<CameraManagement>();
        cameraManager.target = selector;

        blocksManager = new GameObject("BlocksManager").AddComponent<BlocksManager>();
        blocksManager.cameraManager = cameraManager;
        blocksManager.selector = selector;
        blocksManager.blockBase = BlockPrefab("blockBase", BlockType.Base, "Aggregable");
        blocksManager.blockDemicube = BlockPrefab("blockDemicube", BlockType.DemiCube, "Aggregable");
        blocksManager.blockWheel = BlockPrefab("blockWheel", BlockType.Wheel, "Non-aggregable");
        // Only the wheel prefab is flattened to a 1.75 × 0.25 × 1.75 disc; its collider box takes
        // this scale.
        blocksManager.blockWheel.transform.localScale = new Vector3(1.75f, 0.25f, 1.75f);
        blocksManager.blockReactor = BlockPrefab("blockReactor", BlockType.Reactor, "Non-aggregable");

        guiManager = new GameObject("GUIManager").AddComponent<GUIManager>();
        guiManager.blockManager = blocksManager;
        guiManager.cameraManager = cameraManager;
        guiManager.buttonStyle = new GUIStyle();
        guiManager.menuItemStyle = new GUIStyle();
        guiManager.galleryStyle = new GUIStyle { fixedWidth = 160f, fixedHeight = 100f };
        guiManager.bigTextStyle = new GUIStyle();
        guiManager.gallery = new[] { "Empty toy", "Truck", "Shuttle", "Mill", "Copter", "Devil" }
            .Select(toy => new GUIContent(toy)).ToArray();
        // These two links can only be set here, once the GUIManager exists, because the camera and
        // GUI managers each point at the other.
        cameraManager.blockManager = blocksManager;
        cameraManager.guiManager = guiManager;

        worldManager = new GameObject("WorldManager").AddComponent<WorldManager>();
        worldManager.planeTemplate = Player.Prefab("planeTemplate");
        // A box with zero height and 20 × 20 across, so rays can hit the ground plane.
        worldManager.planeTemplate.AddComponent<Collider>().size = new Vector3(20f, 0f, 20f);
        worldManager.tilesParent = new GameObject("Tiles").transform;

        new GameObject("iAd").AddComponent<iAd>();
    }

    /// <summary>
    /// Makes a block template tagged with its role. Wheels and reactors are tagged
    /// "Non-aggregable", so they also get their own Rigidbody without gravity and a ConstantForce.
    /// Block.Start later records that force, and SetPause switches it off and on.
    /// </summary>
    private static GameObject BlockPrefab(string name, BlockType type, string tag)
    {
        GameObject prefab = Player.Prefab(name);
        prefab.tag = tag;
        prefab.AddComponent<Block>().blockType = type;
        prefab.AddComponent<Collider>();
        prefab.AddComponent<Renderer>().material = new Material(Shader.Find("Diffuse"));
        if (tag == "Non-aggregable")
        {
            prefab.AddComponent<Rigidbody>().useGravity = false;
            prefab.AddComponent<ConstantForce>();
        }
        return prefab;
    }
}
