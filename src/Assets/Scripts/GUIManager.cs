/*
 * Runs the touch interface of a block-building toy editor with Unity's immediate-mode GUI. It
 * moves through title, gallery, help and in-game states held in state. Update reads raw touch and
 * mouse input to scroll the gallery and to leave the title and help screens. OnGUI redraws the
 * current state on every GUI event and, once in game, draws a five-slot toolbar whose pop-up
 * panels (block types, colours, menu) are tracked in the static deploy field. Presses call into
 * BlocksManager and ToySerializer to change tool, block, colour or play mode and to load, save or
 * clear toys. The static palette stays null until Start runs, so the static colour helpers only
 * work after that.
 */
using UnityEngine;

public class GUIManager : MonoBehaviour
{
    public BlocksManager blockManager;
    public CameraManagement cameraManager;
    public GUIStyle buttonStyle;
    public GUIStyle menuItemStyle;
    public GUIStyle galleryStyle;
    public GUIStyle bigTextStyle;
    public Texture logoTexture;
    public GUIContent[] gallery;
    /// <summary>
    /// Says which pop-up panel is open: Components, Colors, Menu or Nothing. Opening one replaces
    /// another, so at most one panel is drawn at a time.
    /// </summary>
    public static Deploy deploy;
    /// <summary>
    /// Tool last picked from the toolbar. It decides whether a second press on a slot toggles that
    /// slot's panel or first switches the block manager to that slot's tool.
    /// </summary>
    private Tool lastUsedTool;
    /// <summary>
    /// Left x of the toolbar, chosen so that five slots of horizontalMargin width are centred. For
    /// an 800 px wide screen: 400 - 0.5 * 315 = 242.5, which the cast turns into 242.
    /// </summary>
    private static int IHMLeft;
    /// <summary>
    /// Palette of 25 colours shared through GetColor. Every fifth entry (4, 9, 14, 19, 24) has
    /// alpha 0.6, and isTransparentColor reports exactly those entries.
    /// </summary>
    private static Color[] colors;
    private GUIState state;
    private Vector2 scrollView = Vector2.zero;
    private Texture texCamera;
    private Texture texMagnet;
    private Texture texShade;
    private Texture texTitle;
    private Texture texMenu;
    private Texture texMenuArrow;
    private Texture texCube;
    private Texture texDemiCube;
    private Texture texReactor;
    private Texture texWheel;
    private Texture texHelp;
    private Texture texHelpTips;
    private Texture texPlay;
    private Texture texPause;
    private Texture texColor;
    private Texture texColorSelected;
    private Texture texCubeSelected;
    private Texture texDemiCubeSelected;
    private Texture texReactorSelected;
    private Texture texWheelSelected;
    private Texture texDelete;
    private Texture texRotate;
    private Texture texPaint;
    private Texture texDeleteSelected;
    private Texture texRotateSelected;
    private Texture texPaintSelected;
    private Texture componentTexCube;
    private Texture componentTexDemiCube;
    private Texture componentTexReactor;
    private Texture componentTexWheel;
    private Texture componentTexDelete;
    private Texture componentTexRotate;
    private Texture componentTexPaint;
    private Texture componentTex;
    private Texture texStatusBar;
    private Texture texToStart;
    
    /// <summary>
    /// One-shot flags. A button press sets one, and the block right after the press clears it and
    /// acts on it in the same GUI call.
    /// </summary>
    private bool componentsActivated;
    private bool toolRotateActivated;
    private bool toolDeleteActivated;
    private bool colorsActivated;
    private bool menuActivated;

    /// <summary>
    /// Gallery cell picked in the SelectionGrid. It is -1 while nothing is picked and is reset to
    /// -1 after each load.
    /// </summary>
    private int toyChoice = -1;
    private int toySelected;
    private bool clickToChoose;

    /// <summary>
    /// Time spent in Moved touch phases since the last Began. It grows only on Update calls where
    /// the finger actually moves.
    /// </summary>
    private float timeSinceTouchBegan;
    /// <summary>
    /// Multiplier from finger movement in pixels to gallery scroll. With 4, a 10 px swipe right
    /// lowers scrollView.x by 40.
    /// </summary>
    private float swipeSensibility = 4.0f;
    private float tapGracePeriod = 0.15f;
    private float selectDelay;
    /// <summary>
    /// Grow factor from 0 to 1 that scales the buttons of a newly opened panel. It is reset to 0
    /// when a panel opens, so the buttons grow from nothing.
    /// </summary>
    private float smoothFactor;
    /// <summary>
    /// Fade and slide timer, set to 2 when a toy is loaded from the gallery. While it is above 0
    /// the toolbar sits lower and is more transparent. At 2 the toolbar is fully below the screen
    /// with alpha 0, and at 0 it is in place and opaque.
    /// </summary>
    private float titleTimer;

    private string savePath;
    private string saveDefaultName = "myToy";

    /// <summary>
    /// Layout constants in GUI pixels. margin is negative, so "- margin" in the stacking maths
    /// moves a button 10 px down, and squareButtonSize + margin gives a step of 54 px. This makes
    /// the stacked buttons overlap slightly.
    /// </summary>
    private static int squareButtonSize = 64;
    private static int smallButtonSize = 28;
    private static int margin = -10;
    private static int horizontalMargin = 63;
    private static int menuMargin = 20;
    private static int toolMargin = 5;
    private static int borderMargin = 2;

    /// <summary>
    /// Set when OnGUI changes state. It makes the next Update return early, so the release that
    /// pressed the button is not also taken as the tap that leaves the help screen.
    /// </summary>
    private bool ignoreThisClick;

    public GUIState State
    {
        get { return state; }
    }

    private void Start()
    {
        // Same toolbar centring as in OnGUI, computed here so the value is ready before the first
        // GUI pass.
        IHMLeft = (int)(0.5f * Screen.width - 0.5f * (5 * horizontalMargin));
        savePath = "/sdcard/ToyCrafterSaves/";
        texToStart = Resources.Load("tap-to-start") as Texture;
        texTitle = Resources.Load("title-small") as Texture;
        texHelp = Resources.Load("help-screen-small") as Texture;
        texShade = Resources.Load("shade-small") as Texture;
        texCamera = Resources.Load("camera") as Texture;
        texMagnet = Resources.Load("magnet") as Texture;
        texHelpTips = Resources.Load("help-screen-tips") as Texture;
        texMenuArrow = Resources.Load("menu-arrow") as Texture;
        texMenu = Resources.Load("menu") as Texture;
        texStatusBar = Resources.Load("status-bar") as Texture;
        texPlay = Resources.Load("play-button") as Texture;
        texPause = Resources.Load("pause") as Texture;
        texColor = Resources.Load("color") as Texture;
        texColorSelected = Resources.Load("color-selected") as Texture;
        texCube = Resources.Load("cube") as Texture;
        texDemiCube = Resources.Load("demiCube") as Texture;
        texReactor = Resources.Load("reactor") as Texture;
        texWheel = Resources.Load("wheel") as Texture;
        texCubeSelected = Resources.Load("cube-selected") as Texture;
        texDemiCubeSelected = Resources.Load("demiCube-selected") as Texture;
        texReactorSelected = Resources.Load("reactor-selected") as Texture;
        texWheelSelected = Resources.Load("wheel-selected") as Texture;
        texDelete = Resources.Load("delete") as Texture;
        texRotate = Resources.Load("rotate") as Texture;
        texPaint = Resources.Load("paint") as Texture;
        texDeleteSelected = Resources.Load("delete-selected") as Texture;
        texRotateSelected = Resources.Load("rotate-selected") as Texture;
        texPaintSelected = Resources.Load("paint-selected") as Texture;
        state = GUIState.Title;
        deploy = Deploy.Nothing;
        lastUsedTool = Tool.PlaceBlock;

        // Hides the block selector and parks it at the origin while the title and gallery screens
        // are shown.
        foreach (Renderer r in blockManager.selector.GetComponentsInChildren<Renderer>())
        {
            r.enabled = false;
        }

        blockManager.selector.transform.position = Vector3.zero;
        // Five rows of five colours. Each row ends with a translucent variant of its first colour,
        // and that row order matches the colour grid drawn in manageGUIColors.
        colors = new Color[25];
        colors[0] = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        colors[1] = new Color(0.7f, 0.7f, 0.7f, 1.0f);
        colors[2] = new Color(0.4f, 0.4f, 0.4f, 1.0f);
        colors[3] = new Color(0.1f, 0.1f, 0.1f, 1.0f);
        colors[4] = new Color(1.0f, 1.0f, 1.0f, 0.6f);
        colors[5] = new Color(1.0f, 0.0f, 0.0f, 1.0f);
        colors[6] = new Color(1.0f, 0.4f, 0.0f, 1.0f);
        colors[7] = new Color(1.0f, 0.85f, 0.0f, 1.0f);
        colors[8] = new Color(1.0f, 1.0f, 0.0f, 1.0f);
        colors[9] = new Color(1.0f, 0.0f, 0.0f, 0.6f);
        colors[10] = new Color(0.0f, 0.0f, 1.0f, 1.0f);
        colors[11] = new Color(0.7f, 0.34f, 1.0f, 1.0f);
        colors[12] = new Color(0.85f, 0.0f, 1.0f, 1.0f);
        colors[13] = new Color(1.0f, 0.0f, 1.0f, 1.0f);
        colors[14] = new Color(0.0f, 0.0f, 1.0f, 0.6f);
        colors[15] = new Color(0.0f, 0.9f, 1.0f, 1.0f);
        colors[16] = new Color(0.0f, 0.58f, 1.0f, 1.0f);
        colors[17] = new Color(0.35f, 0.35f, 0.85f, 1.0f);
        colors[18] = new Color(0.2f, 0.2f, 0.86f, 1.0f);
        colors[19] = new Color(0.0f, 0.9f, 1.0f, 0.6f);
        colors[20] = new Color(0.0f, 1.0f, 0.0f, 1.0f);
        colors[21] = new Color(0.5f, 0.8f, 0.12f, 1.0f);
        colors[22] = new Color(0.85f, 0.55f, 0.2f, 1.0f);
        colors[23] = new Color(0.43f, 0.28f, 0.11f, 1.0f);
        colors[24] = new Color(0.0f, 1.0f, 0.0f, 0.6f);
        lastUsedTool = Tool.PlaceBlock;
    }

    /// <summary>
    /// Per-frame input handling outside the GUI system: dragging scrolls the gallery, and a mouse
    /// release moves from Title to Gallery or from Help to InGame.
    /// </summary>
    private void Update()
    {        
        // Only a single touch scrolls the gallery. A touch that moves for less than tapGracePeriod
        // does not scroll, so a short tap can still pick a toy.
        if (state == GUIState.Gallery)
        {
            if (Input.touchCount == 1)
            {
                if (Input.touches[0].phase == TouchPhase.Began)
                {
                    timeSinceTouchBegan = 0;
                }

                if (Input.touches[0].phase == TouchPhase.Moved)
                {
                    timeSinceTouchBegan += Time.deltaTime;
                    if (timeSinceTouchBegan > tapGracePeriod)
                    {
                        // deltaPosition is the movement since the last frame. Subtracting it makes
                        // the content follow the finger.
                        scrollView.x -= Input.touches[0].deltaPosition.x * swipeSensibility;
                    }
                }
            }
        }

        // Skips one whole Update, including the state checks below, after a GUI button changed
        // state.
        if (ignoreThisClick)
        {
            ignoreThisClick = false;
            return;
        }

        // Interaction with the blocks is frozen again on every Update while the help screen is up.
        if (state == GUIState.Help)
        {
            blockManager.FreezeInteraction();
        }
       
        // Title goes to Gallery on any release. Help goes to InGame and reactivates the block
        // manager, recentring on a block. The Title branch sets Gallery, not Help, so one release
        // never skips both screens.
        if (Input.GetMouseButtonUp(0))
        {
            if (state == GUIState.Title)
            {
                state = GUIState.Gallery;

            }
            if (state == GUIState.Help)
            {
                state = GUIState.InGame;
                blockManager.Activate();
                blockManager.OnButton = true;
                blockManager.CenterToNextBlock();
            }
        }
    }
    
    /// <summary>
    /// Redraws the interface on each GUI event. The title and gallery states return early. The help
    /// state draws its overlay and then falls through, so the toolbar shows behind and beneath it.
    /// </summary>
    private void OnGUI()
    {
        // Recomputed on every GUI event, so the toolbar stays centred if the screen width changes.
        IHMLeft = (int)(0.5f * Screen.width - 0.5f * (5 * horizontalMargin));
        if (state == GUIState.Title)
        {
            // Moves between 1.0 and 1.15 and back, over 1.2 s each way, to bob the "Tap to Start"
            // label up and down.
            float pingpong = 1.0f + Mathf.PingPong(Time.time * 0.25f, 0.15f);
            GUI.DrawTexture(new Rect(0.5f * (Screen.width - texTitle.width), 0.2f * Screen.height, texTitle.width, texTitle.height), texTitle);
            GUI.Label(new Rect(0, 0.25f * Screen.height + pingpong * 0.1f * Screen.height, Screen.width, 0.4f * Screen.height), "Tap to Start", bigTextStyle);
            GUI.color = Color.yellow;
            GUI.Label(new Rect(0, 0.8f * Screen.height, Screen.width, 0.2f * Screen.height), "Bluefern Studio", bigTextStyle);
            GUI.color = Color.white;
            return;
        }
        else
        {
            // Decreased per OnGUI call rather than per frame. Unity can call OnGUI several times
            // in one frame, so the fade can run faster than wall-clock time.
            if (titleTimer > 0)
            {
                titleTimer -= Time.deltaTime;
            }
        }
        
        if (state == GUIState.Help)
        {
            // The alpha is 1 - titleTimer, so the help overlay stays invisible while the timer is
            // above 1 and then fades in. The title on top is drawn at full opacity.
            GUI.color = new Color(1.0f, 1.0f, 1.0f, 1f - titleTimer);
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), texShade);
            GUI.DrawTexture(new Rect(0.5f * (Screen.width - texHelp.width), 0.5f * (Screen.height - texHelp.height), texHelp.width, texHelp.height), texHelp);
            GUI.DrawTexture(new Rect(0.5f * (Screen.width - texHelpTips.width), Screen.height - squareButtonSize - texHelpTips.height, texHelpTips.width, texHelpTips.height), texHelpTips);
            GUI.color = Color.white;
            GUI.DrawTexture(new Rect(0.5f * (Screen.width - texTitle.width), 0.2f * Screen.height, texTitle.width, texTitle.height), texTitle);
        }

        if (state == GUIState.Gallery)
        {
            GUI.DrawTexture(new Rect(0.5f * (Screen.width - texTitle.width), 0.2f * Screen.height, texTitle.width, texTitle.height), texTitle);
            GUI.Label(new Rect(0, 0.4f * Screen.height, Screen.width, 0.1f * Screen.height), "Select a toy", bigTextStyle);

            // The scroll view's content rectangle is one gallery cell wide per entry, so swiping
            // and the scroll bar cover the whole row of toys.
            scrollView = 
                GUI.BeginScrollView(new Rect(0.03f*Screen.width, 0.5f * Screen.height, 0.94f*Screen.width, galleryStyle.fixedHeight + 20), scrollView, new Rect(0, 0, gallery.Length * galleryStyle.fixedWidth, galleryStyle.fixedHeight));
            // One row with one column per gallery entry.
            toyChoice = GUI.SelectionGrid(new Rect(0, 0, gallery.Length * galleryStyle.fixedWidth, galleryStyle.fixedHeight), toyChoice, gallery, gallery.Length, galleryStyle);
            GUI.EndScrollView();
            // A press only flags the choice. The load itself happens in the block below during the
            // same call.
            if (GUI.Button(new Rect(0.5f*(Screen.width -squareButtonSize), 0.5f*Screen.height + galleryStyle.fixedHeight + 20, squareButtonSize, squareButtonSize), "Load", menuItemStyle))
            {
                toySelected = toyChoice;
                clickToChoose = true;
            }
            // Freezes interaction, switches to Help with a 2-second fade, and makes the next
            // Update skip so this release does not close the help at once.
            if (clickToChoose)
            {
                blockManager.FreezeInteraction();
                clickToChoose = false;
                state = GUIState.Help;
                titleTimer = 2f;
                ignoreThisClick = true;
                blockManager.OnButton = true;

                // Gallery indices 1 to 5 load a built-in prefab. Any other value, including 0 and
                // -1, leaves the board as it is.
                switch (toyChoice)
                {
                    case 1:
                        ToySerializer.LoadPrefab(ToyPrefab.Truck, blockManager);
                        break;
                    case 2:
                        ToySerializer.LoadPrefab(ToyPrefab.Shuttle, blockManager);
                        break;
                    case 3:
                        ToySerializer.LoadPrefab(ToyPrefab.Mill, blockManager);
                        break;
                    case 4:
                        ToySerializer.LoadPrefab(ToyPrefab.Copter, blockManager);
                        break;
                    case 5:
                        ToySerializer.LoadPrefab(ToyPrefab.Devil, blockManager);
                        break;
                }
                toyChoice = -1;
                toySelected = 0;
                blockManager.Activate();
            }
            return;
        }

        // Sets the base fade for the in-game toolbar: alpha goes from 0 at titleTimer 2 up to 1 at
        // 0.
        GUI.color = new Color(1.0f, 1.0f, 1.0f, 1f - 0.5f * titleTimer);

        // The editing toolbar and its panels are drawn only while the block manager reports a
        // pause. The play/pause strip and the camera toggle are drawn in every in-game state.
        if (BlocksManager.IsPaused())
        {
            manageGUIComponents();
            manageGUITools();
            manageGUIColors();
            manageGUIMenu();
        }
        manageGUIPlayPause();
        manageGUIGizmos();
    }

    /// <summary>
    /// Camera toggle in the top-right corner. It shows the camera icon in Quake mode and the magnet
    /// otherwise, and a press switches to the other mode.
    /// </summary>
    private void manageGUIGizmos()
    {
        if (cameraManager.Mode == CameraMode.Quake)
        {
            if (GUI.Button(new Rect(Screen.width - squareButtonSize, 0, squareButtonSize, squareButtonSize), texCamera, string.Empty))
            {
                blockManager.OnButton = true;
                cameraManager.Mode = CameraMode.Orbital;
            }
        }
        else
        {
            if (GUI.Button(new Rect(Screen.width - squareButtonSize, 0, squareButtonSize, squareButtonSize), texMagnet, string.Empty))
            {
                blockManager.OnButton = true;
                cameraManager.Mode = CameraMode.Quake;
            }
        }
    }

    /// <summary>
    /// Draws the block-type slot of the toolbar and, when deploy is Components, a column of buttons
    /// above it for every block type except the current one.
    /// </summary>
    private void manageGUIComponents()
    {
        // The same grow step appears in manageGUIColors and manageGUIMenu. All three run in one
        // pass while paused, so smoothFactor gains about 3 × 1.5 × deltaTime per call.
        if (smoothFactor < 1)
        {
            smoothFactor += Time.deltaTime * 1.5f;
        }
        if (smoothFactor >= 1)
        {
            smoothFactor = 1f;
        }

        // A type uses its highlighted texture only when it is the current block and the tool is
        // PlaceBlock. The Help state below forces all of them back to plain.
        if (blockManager.CurrentBlock != blockManager.blockBase || blockManager.CurrentTool != Tool.PlaceBlock)
        {
            componentTexCube = texCube;
        }
        else
        {
            componentTexCube = texCubeSelected;
        }
        if (blockManager.CurrentBlock != blockManager.blockDemicube || blockManager.CurrentTool != Tool.PlaceBlock)
        {
            componentTexDemiCube = texDemiCube;
        }
        else
        {
            componentTexDemiCube = texDemiCubeSelected;
        }
        if (blockManager.CurrentBlock != blockManager.blockWheel || blockManager.CurrentTool != Tool.PlaceBlock)
        {
            componentTexWheel = texWheel;
        }
        else
        {
            componentTexWheel = texWheelSelected;
        }
        if (blockManager.CurrentBlock != blockManager.blockReactor || blockManager.CurrentTool != Tool.PlaceBlock)
        {
            componentTexReactor = texReactor;
        }
        else
        {
            componentTexReactor = texReactorSelected;
        }
        if (state == GUIState.Help)
        {
            componentTexCube = texCube;
            componentTexDemiCube = texDemiCube;
            componentTexWheel = texWheel;
            componentTexReactor = texReactor;
        }
        // Picks the texture of the current block for the main slot, so the slot always shows what
        // will be placed.
        componentTex = componentTexCube;
        if (blockManager.CurrentBlock == blockManager.blockBase)
        {
            componentTex = componentTexCube;
        }
        else if (blockManager.CurrentBlock == blockManager.blockDemicube)
        {
            componentTex = componentTexDemiCube;
        }
        else if (blockManager.CurrentBlock == blockManager.blockWheel)
        {
            componentTex = componentTexWheel;
        }
        else if (blockManager.blockReactor)
        {
            componentTex = componentTexReactor;
        }
        else
        {
            componentTex = componentTexCube;
        }
		// Slides the slot up as titleTimer falls. For a 480 px screen it sits at y 544 (off
		// screen) when the timer is 2 and at 416 when it is 0.
		int originY = (int)(Screen.height - squareButtonSize +  titleTimer*squareButtonSize);
        if (state != GUIState.Help)
        {
            // Bobbing arrow above the slot, between 8 and 12 px over the button. It is shown while
            // block placing is the last tool and its panel is closed.
            float offsetArrow = originY - 8 - (8 * Mathf.PingPong(Time.time, 0.5f));
            if (lastUsedTool == Tool.PlaceBlock && deploy != Deploy.Components)
            {
                GUI.DrawTexture(new Rect(IHMLeft + borderMargin + 0.5f * (squareButtonSize - texMenuArrow.width), offsetArrow, texMenuArrow.width, texMenuArrow.height), texMenuArrow);
            }
        }
        if (GUI.Button(new Rect(IHMLeft+borderMargin, originY, squareButtonSize, squareButtonSize), componentTex, buttonStyle))
        {
            componentsActivated = true;
        }
        // If already placing, a press toggles the panel and restarts the grow. Otherwise the first
        // press only switches the tool back to PlaceBlock and closes any panel.
        if (componentsActivated)
        {
            componentsActivated = false;
            if (lastUsedTool == Tool.PlaceBlock)
            {
                if (deploy != Deploy.Components)
                {
                    deploy = Deploy.Components;
                    smoothFactor = 0f;
                }
                else
                {
                    deploy = Deploy.Nothing;
                }
            }
            else
            {
                deploy = Deploy.Nothing;
                blockManager.CurrentTool = Tool.PlaceBlock;
                lastUsedTool = Tool.PlaceBlock;
            }
            blockManager.OnButton = true;
        }
        // Each listed type stacks upward from the previous button. Picking one sets the tool and
        // block and closes the panel.
        if (deploy == Deploy.Components)
        {
            if (blockManager.CurrentBlock != blockManager.blockBase)
            {
                // The first step also adds menuMargin: originY - 64 + 10 - 20, so 74 px above the
                // main slot. Later buttons step 59 px (toolMargin 5). If the current block is the
                // base, the demicube button takes the 59 px step directly from the main slot.
                originY = originY - squareButtonSize - margin - menuMargin;

                if (GUI.Button(new Rect(IHMLeft+borderMargin, originY, squareButtonSize * smoothFactor, squareButtonSize * smoothFactor), componentTexCube, buttonStyle))
                {
                    deploy = Deploy.Nothing;
                    blockManager.CurrentTool = Tool.PlaceBlock;
                    blockManager.CurrentBlock = blockManager.blockBase;
                    blockManager.OnButton = true;
                }
            }
            if (blockManager.CurrentBlock != blockManager.blockDemicube)
            {
                originY = originY - squareButtonSize - margin - toolMargin;
                if (GUI.Button(new Rect(IHMLeft+borderMargin, originY, squareButtonSize * smoothFactor, squareButtonSize * smoothFactor), componentTexDemiCube, buttonStyle))
                {
                    deploy = Deploy.Nothing;
                    blockManager.CurrentTool = Tool.PlaceBlock;
                    blockManager.CurrentBlock = blockManager.blockDemicube;
                    blockManager.OnButton = true;
                }
            }
            if (blockManager.CurrentBlock != blockManager.blockWheel)
            {
                originY = originY - squareButtonSize - margin - toolMargin;
                if (GUI.Button(new Rect(IHMLeft + borderMargin, originY, squareButtonSize * smoothFactor, squareButtonSize * smoothFactor), componentTexWheel, buttonStyle))
                {
                    deploy = Deploy.Nothing;
                    blockManager.CurrentTool = Tool.PlaceBlock;
                    blockManager.CurrentBlock = blockManager.blockWheel;
                    blockManager.OnButton = true;
                }
            }
            if (blockManager.CurrentBlock != blockManager.blockReactor)
            {
                originY = originY - squareButtonSize - margin - toolMargin;
                if (GUI.Button(new Rect(IHMLeft + borderMargin, originY, squareButtonSize * smoothFactor, squareButtonSize * smoothFactor), componentTexReactor, buttonStyle))
                {
                    deploy = Deploy.Nothing;
                    blockManager.CurrentTool = Tool.PlaceBlock;
                    blockManager.CurrentBlock = blockManager.blockReactor;
                    blockManager.OnButton = true;
                }
            }
        }
    }

    /// <summary>
    /// Rotate and delete buttons in slots 1 and 3. Each closes any open panel and acts on the
    /// selected block through the block manager.
    /// </summary>
    private void manageGUITools()
    {
        componentTexDelete = texDelete;
        componentTexRotate = texRotate;
        if (blockManager.CurrentTool == Tool.PaintBlock)
        {
            componentTexPaint = texPaintSelected;
        }
        else
        {
            componentTexPaint = texPaint;
        }
		// Uses the same slide-in height as the block-type slot, so the toolbar moves as one row.
		int originY = (int)(Screen.height - squareButtonSize +  titleTimer*squareButtonSize);
        if (GUI.Button(new Rect(IHMLeft+borderMargin + horizontalMargin, originY, squareButtonSize, squareButtonSize), componentTexRotate, buttonStyle))
        {
            toolRotateActivated = true;
        }
        if (toolRotateActivated)
        {
            toolRotateActivated = false;
            deploy = Deploy.Nothing;
            blockManager.RotateSelectedBlock();
            blockManager.OnButton = true;
        }
        if (GUI.Button(new Rect(IHMLeft+borderMargin + 3 * horizontalMargin, originY, squareButtonSize, squareButtonSize), componentTexDelete, buttonStyle))
        {
            toolDeleteActivated = true;
        }
        if (toolDeleteActivated)
        {
            toolDeleteActivated = false;
            deploy = Deploy.Nothing;
            blockManager.DeleteSelectedBlock();
            blockManager.OnButton = true;
        }
    }

    /// <summary>
    /// Draws the paint slot (slot 2) tinted with the current colour. When deploy is Colors it also
    /// draws a 5 × 5 grid of colour swatches above the toolbar.
    /// </summary>
    private void manageGUIColors()
    {
        if (smoothFactor < 1)
        {
            smoothFactor += Time.deltaTime * 1.5f;
        }
        if (smoothFactor >= 1)
        {
            smoothFactor = 1f;
        }

        componentTexPaint = texColorSelected;
        if (blockManager.CurrentTool == Tool.PaintBlock)
        {
            componentTexPaint = texPaintSelected;
        }

        // GUI.color tints the slot with the current palette entry. When titleTimer is running, the
        // alpha is then replaced by the fade value.
        GUI.color = colors[blockManager.CurrentColorIndex];
        
		if(titleTimer > 0)
		{
			GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, 1f - 0.5f * titleTimer);
		}

		int originY = (int)(Screen.height - squareButtonSize +  titleTimer*squareButtonSize);
        if (state != GUIState.Help)
        {
            float offsetArrow = originY - 8 - (8 * Mathf.PingPong(Time.time, 0.5f));
            if (lastUsedTool == Tool.PaintBlock && deploy != Deploy.Colors)
            {
                GUI.DrawTexture(new Rect(IHMLeft + borderMargin + 2 * horizontalMargin + 0.5f * (squareButtonSize - texMenuArrow.width), offsetArrow, texMenuArrow.width, texMenuArrow.height), texMenuArrow);
            }
        }
        if (GUI.Button(new Rect(IHMLeft+borderMargin + 2 * horizontalMargin, originY, squareButtonSize, squareButtonSize), componentTexPaint, buttonStyle))
        {
            colorsActivated = true;
        }
        if (colorsActivated)
        {
            colorsActivated = false;
            if (lastUsedTool == Tool.PaintBlock)
            {
                if (deploy != Deploy.Colors)
                {
                    deploy = Deploy.Colors;
                    smoothFactor = 0f;
                }
                else
                {
                    deploy = Deploy.Nothing;
                }
            }
            else
            {
                deploy = Deploy.Nothing;
                blockManager.CurrentTool = Tool.PaintBlock;
                lastUsedTool = Tool.PaintBlock;
            }
            blockManager.OnButton = true;
        }
        // colorIndex goes from 0 to 24 in step with the nested loops, so each swatch matches its
        // palette entry.
        int colorIndex = 0;
        if (deploy == Deploy.Colors)
        {
            // j counts down, so palette row 0 lands on the top grid row. Row j is drawn at
            // Screen.height - (j + 2) * 54 - 20: for a 480 px screen, j = 4 gives y 136 and j = 0
            // gives y 352. Column i is placed at x IHMLeft + 2 + 54 * i.
            for (int j = 4; j >= 0; j--)
            {
                for (int i = 0; i < 5; i++)
                {
                    GUI.color = colors[colorIndex];
                    if (titleTimer > 0)
                    {
                        GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, 1f - 0.5f * titleTimer);
                    }
                    // The current colour uses the selected swatch texture. Either swatch sets the
                    // colour and closes the panel.
                    if (colorIndex == blockManager.CurrentColorIndex)
                    {
                        if (GUI.Button(new Rect(IHMLeft + borderMargin + i * (squareButtonSize + margin), Screen.height - (j + 2) * (squareButtonSize + margin) - menuMargin, squareButtonSize * smoothFactor, squareButtonSize * smoothFactor), texColorSelected, buttonStyle))
                        {
                            blockManager.CurrentColorIndex = colorIndex;
                            blockManager.OnButton = true;
                            deploy = Deploy.Nothing;
                        }
                    }
                    else
                    {
                        if (GUI.Button(new Rect(IHMLeft + borderMargin + i * (squareButtonSize + margin), Screen.height - (j + 2) * (squareButtonSize + margin) - menuMargin, squareButtonSize * smoothFactor, squareButtonSize * smoothFactor), texColor, buttonStyle))
                        {
                            blockManager.CurrentColorIndex = colorIndex;
                            blockManager.OnButton = true;
                            deploy = Deploy.Nothing;
                        }
                    }
                    colorIndex++;
                }
            }
        }
        // Resets the tint so the drawing after this is not coloured by the last swatch.
        GUI.color = new Color(1f, 1f, 1f, 1f - 0.5f * titleTimer);
    }

    /// <summary>
    /// While the blocks are not paused, shows a 320 × 32 status strip at the bottom with a pause
    /// icon centred on it. Pressing the strip calls PlayPause(false).
    /// </summary>
    private void manageGUIPlayPause()
    {
        // 28 px square, horizontally centred, 27 px above the bottom edge.
        Rect r = new Rect(0.5f * (Screen.width - smallButtonSize), Screen.height - 27, smallButtonSize, smallButtonSize);
        if (!BlocksManager.IsPaused())
        {
            if (GUI.Button(new Rect(IHMLeft, Screen.height - 27, 320, 32), texStatusBar, string.Empty))
            {
                blockManager.PlayPause(false);
                blockManager.OnButton = true;
            }
            GUI.DrawTexture(r, texPause);
        }
    }

    /// <summary>
    /// Menu slot (slot 4) with a column of Play, Load, Save, New, Help! and Lost? buttons that
    /// opens above it.
    /// </summary>
    private void manageGUIMenu()
    {
        if (smoothFactor < 1)
        {
            smoothFactor += Time.deltaTime * 1.5f;
        }
        if (smoothFactor >= 1)
        {
            smoothFactor = 1f;
        }
        // Slides with a 54 px step per timer unit, not the 64 px of the other slots, so at
        // titleTimer 2 this button is 20 px higher than its neighbours.
        int originY = (int)(Screen.height - squareButtonSize + titleTimer * (squareButtonSize + margin));
        if (GUI.Button(new Rect(IHMLeft+borderMargin + 4 * horizontalMargin, originY, squareButtonSize, squareButtonSize), texMenu, buttonStyle))
        {
            blockManager.OnButton = true;
            menuActivated = true;
        }
        if (menuActivated)
        {
            menuActivated = false;
            // Toggles the menu panel and restarts the grow animation when it opens.
            if (deploy != Deploy.Menu)
            {
                deploy = Deploy.Menu;
                smoothFactor = 0f;
            }
            else
            {
                deploy = Deploy.Nothing;
            }
            blockManager.OnButton = true;
        }
        if (deploy == Deploy.Menu)
        {
            // Play sits at Screen.height - 128 (74 px up, then 54 more), and Load 54 px above it.
            // The spacing from Load upward is scaled by smoothFactor, so those items spread out as
            // the panel grows.
            originY = Screen.height - squareButtonSize - margin - menuMargin;
            originY = originY - squareButtonSize - margin;
            if (GUI.Button(new Rect(IHMLeft + borderMargin + 4 * horizontalMargin, originY, squareButtonSize * smoothFactor, squareButtonSize * smoothFactor), texPlay, string.Empty))
            {
                deploy = Deploy.Nothing;
                blockManager.OnButton = true;
                blockManager.PlayPause(true);
                blockManager.OnButton = true;
            }
            
            originY = originY - squareButtonSize - margin;
            if (GUI.Button(new Rect(IHMLeft+borderMargin + 4 * horizontalMargin, originY, squareButtonSize * smoothFactor, squareButtonSize * smoothFactor), "Load", menuItemStyle))
            {
                deploy = Deploy.Nothing;
                blockManager.OnButton = true;
                // Load and Save both use the single fixed path built from savePath and
                // saveDefaultName.
                ToySerializer.LoadFromFile(savePath + saveDefaultName, blockManager);
            }
            originY = originY - (int)((squareButtonSize + margin) * smoothFactor);
            if (GUI.Button(new Rect(IHMLeft+borderMargin + 4 * horizontalMargin, originY, squareButtonSize * smoothFactor, squareButtonSize * smoothFactor), "Save", menuItemStyle))
            {
                deploy = Deploy.Nothing;
                blockManager.OnButton = true;
                ToySerializer.SaveToFile(savePath + saveDefaultName);
            }
            originY = originY - (int)((squareButtonSize + margin) * smoothFactor);
            if (GUI.Button(new Rect(IHMLeft + borderMargin + 4 * horizontalMargin, originY, squareButtonSize * smoothFactor, squareButtonSize * smoothFactor), "New", menuItemStyle))
            {
                deploy = Deploy.Nothing;
                blockManager.OnButton = true;
                // New clears and deactivates the block manager and returns to the gallery.
                // ignoreThisClick stops the next Update from also acting on this release.
                blockManager.Clear();
                blockManager.Desactivate();
                state = GUIState.Gallery;
                ignoreThisClick = true;
            }
            originY = originY - (int)((squareButtonSize + margin) * smoothFactor);
            if (GUI.Button(new Rect(IHMLeft + borderMargin + 4 * horizontalMargin, originY, squareButtonSize * smoothFactor, squareButtonSize * smoothFactor), "Help!", menuItemStyle))
            {
                deploy = Deploy.Nothing;
                blockManager.OnButton = true;
                // Goes back to Help without resetting titleTimer. At that point the overlay has
                // full alpha unless a fade is still running.
                state = GUIState.Help;
                ignoreThisClick = true;
            }
            originY = originY - (int)((squareButtonSize + margin) * smoothFactor);
            if (GUI.Button(new Rect(IHMLeft + borderMargin + 4 * horizontalMargin, originY, squareButtonSize * smoothFactor, squareButtonSize * smoothFactor), "Lost?", menuItemStyle))
            {
                deploy = Deploy.Nothing;
                blockManager.OnButton = true;
                // Asks the block manager to recentre on a block.
                blockManager.CenterToNextBlock();
            }
        }
    }

    /// <summary>
    /// Returns the palette entry for index. Valid indices are 0 to 24. Any other value throws
    /// IndexOutOfRangeException, and the call fails before Start has filled the palette.
    /// </summary>
    public static Color GetColor(int index)
    {
        return colors[index];
    }

    /// <summary>
    /// True for the five entries with alpha 0.6 (4, 9, 14, 19, 24) and false for every other valid
    /// index. The index range is the same as in GetColor.
    /// </summary>
    public static bool isTransparentColor(int index)
    {
        return colors[index].a < 1f;
    }

    /// <summary>
    /// Reports whether pos lies in a 64 px strip at y ≤ 64, or in the 64 px corner square at the
    /// largest x and y. For positions with y measured from the bottom, as Input positions are,
    /// these cover the toolbar at the bottom and the camera toggle at the top right of the GUI.
    /// </summary>
    public static bool IsOnStuff(Vector2 pos)
    {
        bool isOnStuff = false;
        if (pos.y <= squareButtonSize || (pos.x >= Screen.width - squareButtonSize && pos.y >= Screen.height - squareButtonSize))
        {
            isOnStuff = true;
        }
        return isOnStuff;
    }
}
