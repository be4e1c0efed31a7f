/*
 * Runs a block-building toy. Taps in edit mode (paused) select a grid cell or block, and a second
 * tap on the same cell places or paints a block with the current tool. Every block is registered
 * in toyBlocks under its position rounded to two decimals, and neighbor lists link touching
 * blocks. Base and demicube blocks are grouped under "Aggregate" parent objects that share one
 * rigidbody. Joints between aggregates and wheels or reactors are first recorded in per-aggregate
 * lists and then built on the next Update, once the rigidbody exists. SetPause switches between
 * editing and a running simulation with gravity and collisions.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BlocksManager : MonoBehaviour {

    /// <summary>
    /// In Orbital camera mode a hit only counts when it is nearer than this distance. It is also
    /// how far along the tap ray a block is placed into empty space.
    /// </summary>
    public float grabDistance = 10f;
    /// <summary>
    /// Its Mode selects the hit-distance rule in Update. Its TargetDistance and AdjustDistance are
    /// set after every selection.
    /// </summary>
    public CameraManagement cameraManager;

    /// <summary>
    /// Prefabs that currentBlock can point at. PlaceBlock instantiates whichever one currentBlock
    /// holds. Start defaults to blockBase.
    /// </summary>
    public GameObject blockBase;
    public GameObject blockDemicube;
    public GameObject blockWheel;
    public GameObject blockReactor;
    /// <summary>
    /// Maps Round(position) to the block in that cell. Vector3 keys compare exactly, so every
    /// lookup goes through Round. PlaceBlock(hit) refuses a cell that already has a key.
    /// </summary>
    public Dictionary<Vector3, Block> toyBlocks;
    /// <summary>
    /// Its position is the key of the selected cell, which GetSelectedBlock looks up. Its children
    /// named "...-selector" are shown one at a time; the root is named "Selector".
    /// </summary>
    public Transform selector;
    public Transform centerOfTheWorld;

    private GameObject currentBlock;
    private Tool currentTool;
    /// <summary>
    /// When true, Update skips tap handling for one frame and then clears the flag.
    /// </summary>
    private bool onButton;

	/// <summary>
	/// True means edit mode: no gravity on aggregates and no collisions between layer-0 objects.
	/// False means the toy is running. The field is static, so IsPaused reads it without an
	/// instance.
	/// </summary>
	private static bool				paused;
    /// <summary>
    /// Name of the selector child whose renderer Update keeps visible while paused.
    /// </summary>
    private string selectorName;
	/// <summary>
	/// Update returns at once while this is true. Start sets it and Activate clears it.
	/// </summary>
	private static	bool inactive	= false;
	/// <summary>
	/// Set by a finished single touch or through ScreenTapped, and consumed by the next Update that
	/// handles it.
	/// </summary>
	private bool	screenTapped;
	private static int currentColorIndex;

    
    //////////////
    #region "Aggregation-related stuff"

    private int nextBlockId;
    /// <summary>
    /// Seconds left before taps are handled again. Only counts down while interactionOn is false.
    /// </summary>
    private float interactionTimer;
    private float interactionDelay = 0.25f;
    private bool interactionOn = true;
    /// <summary>
    /// Aggregates waiting for the next Update to give them a rigidbody and build their deferred
    /// joints.
    /// </summary>
    private List<GameObject> updateMe;
    /// <summary>
    /// For each aggregate, the bodies that will carry a joint whose connectedBody is the aggregate.
    /// createJoint puts the joint on its first argument.
    /// </summary>
    private Dictionary<GameObject, List<Rigidbody>> bodiesToConnectFrom;
    /// <summary>
    /// Joint types matched by index to bodiesToConnectFrom, so entry i of both lists describes one
    /// joint.
    /// </summary>
    private Dictionary<GameObject, List<BlockType>> jointsToCreateFrom;
    /// <summary>
    /// For each aggregate, the bodies the aggregate's own new joints will connect to. Paired by
    /// index with jointsToCreateTo.
    /// </summary>
    private Dictionary<GameObject, List<Rigidbody>> bodiesToConnectTo;
    private Dictionary<GameObject, List<BlockType>> jointsToCreateTo;
    /// <summary>
    /// Connected bodies of the joints on an aggregate dissolved by DeleteBlock. tryToReconnect uses
    /// them to plan joints from the rebuilt aggregate back to those bodies. Only Clear empties it.
    /// </summary>
    private List<Rigidbody> bufferBodiesJointedFromMe;

    #endregion
    /////////////

    private int nextBlockIndex;
    /// <summary>
    /// Looked up once in Start. Painting swaps renderers between these two shaders depending on
    /// whether the color is transparent.
    /// </summary>
    private Shader shaderDiffuse;
    private Shader shaderTransparentDiffuse;

    #region Getter/Setter

    public GameObject CurrentBlock
    {
        get { return currentBlock; }
        set { this.currentBlock = value; }
    }

    public Tool CurrentTool
    {
        get { return currentTool; }
        set { this.currentTool = value; }
    }

    public bool OnButton
    {
        get { return onButton; }
        set { this.onButton = value; }
    }

    public bool ScreenTapped
    {
        get { return this.screenTapped; }
        set { this.screenTapped = value; }
    }

	public static bool IsPaused()
	{
		return paused;
	}

    public int CurrentColorIndex
    {
        get { return currentColorIndex; }
        set { currentColorIndex = value; }
    }

    #region "Aggregation-related stuff"

    /// <summary>
    /// Reading this has a side effect: it returns the current id and then increments it. Successive
    /// reads give 0, 1, 2 and so on, so each read uses up one id.
    /// </summary>
    public int NextBlockId
    {
        get { return nextBlockId++; }
    }

    #endregion

    #endregion


    //makes an screen interaction not possible for a short moment
    public void FreezeInteraction()
    {
        // Update counts interactionTimer down and skips whole frames until it reaches zero. With
        // interactionDelay at 0.25, that is about a quarter second.
        interactionOn = false;
        interactionTimer = interactionDelay;
    }

    void Start()
    {
        shaderDiffuse = Shader.Find("Diffuse");
        shaderTransparentDiffuse = Shader.Find("Mobile/Transparent/Vertex Color");
        // A single solver iteration per step, per the inline note.
        Physics.solverIterationCount = 1;//don't want clicks to trigger waking up blocks
        // Starts inactive, so no taps are handled before Activate. SetPause(true) puts the world
        // in edit mode.
        inactive = true;
        SetPause(true);
        this.onButton = false;
        this.currentBlock = blockBase;
        this.selectorName = "Cube-selector";
        toyBlocks = new Dictionary<Vector3, Block>();


        #region "Aggregation-related stuff"

        updateMe = new List<GameObject>();
        bodiesToConnectFrom = new Dictionary<GameObject, List<Rigidbody>>();
        bodiesToConnectTo = new Dictionary<GameObject, List<Rigidbody>>();
        jointsToCreateFrom = new Dictionary<GameObject, List<BlockType>>();
        jointsToCreateTo = new Dictionary<GameObject, List<BlockType>>();
        bufferBodiesJointedFromMe = new List<Rigidbody>();

        #endregion
    }

	public void Activate()
	{
		// Moves the selector to y -2, the height Update uses for ground cells when a tap lands on
		// something that is not a block.
		inactive = false;
		this.selector.position = new Vector3(0f, -2f, 0f);
	}

	public void Desactivate()
	{
		inactive = true;
	}

    /// <summary>
    /// Runs its steps in a fixed order: the inactive check, then the freeze countdown, then the
    /// deferred joint pass (which ends the frame), then selector visibility, then tap handling.
    /// </summary>
    void Update()
    {

		if(inactive)
		{
			return;
		}

		#region "Aggregation-related stuff"

		///do not proceed if interaction with screen is disabled
		if (!interactionOn)
		{
			// Counts down from interactionDelay and re-enables taps once the timer reaches zero.
			// The frame itself is still skipped.
			interactionTimer -= Time.deltaTime;
			if (interactionTimer <= 0.0f)
				interactionOn = true;
			return;
		}

        ///if there are toy-elements where joints need to be added do it now and not in other frame
        if (updateMe.Count > 0)
        {
            // Each queued aggregate without a rigidbody gets one with mass equal to its child
            // count, so an aggregate of 3 blocks weighs 3. Recorded joints are then built from the
            // index-paired body and type lists.
            foreach (GameObject toyElement in updateMe)
            {
                if (!toyElement.rigidbody)
                {
                    //creates a rigidbody for the toy element
                    toyElement.AddComponent<Rigidbody>().useGravity = false;
                    toyElement.rigidbody.mass = toyElement.transform.childCount;
                    toyElement.rigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
                }
                if (bodiesToConnectFrom.ContainsKey(toyElement))
                {
                    for (int i = 0; i < bodiesToConnectFrom[toyElement].Count; i++)
                    {
                        createJoint(bodiesToConnectFrom[toyElement][i], toyElement.rigidbody, jointsToCreateFrom[toyElement][i]);
                    }
                }
                if (bodiesToConnectTo.ContainsKey(toyElement))
                {
                    for (int i = 0; i < bodiesToConnectTo[toyElement].Count; i++)
                    {
                        createJoint(toyElement.rigidbody, bodiesToConnectTo[toyElement][i], jointsToCreateTo[toyElement][i]);
                    }
                }
                // Dropping the entries lets a later queueing of the same aggregate start with
                // fresh lists instead of rebuilding old joints.
                bodiesToConnectFrom.Remove(toyElement);
                bodiesToConnectTo.Remove(toyElement);
                jointsToCreateFrom.Remove(toyElement);
                jointsToCreateTo.Remove(toyElement);
            }
            //clear the list of 'to be update GameObjects'
			updateMe.Clear();
            // The rest of the frame is skipped, so a tap never acts in the same frame that joints
            // are built.
            return; //don't do nothing else in this frame
        }
        #endregion
		
        // While running, every selector renderer is hidden. While paused, only the child named
        // selectorName is shown. The root "Selector" is skipped because GetComponentsInChildren
        // also returns the root itself.
        if (!paused)//deselecting block
        {
            foreach (Renderer rend in selector.GetComponentsInChildren<Renderer>())
            {
                rend.enabled = false;//make all selectors disapear
            }
        }
        else //otherwise show currentBlock selector
        {
            foreach (Transform child in selector.GetComponentsInChildren<Transform>())
            {
                if (child.gameObject.name == selectorName)
                { //if this is current block selector, enable this selector only
                    child.GetComponentInChildren<Renderer>().enabled = true;
                }
                else
                {
                    if ((child.gameObject.name != "Selector"))
                    { //disable the rest (except the parent 'Selector')
                        child.GetComponentInChildren<Renderer>().enabled = false;
                    }
                }
            }
        }

        if (!onButton)
        {
			if (paused)	//if viewer is in edit mode
			{
				//get the tap position on the screen (user may deploy menu)
				if(Input.touchCount == 1)
				{
					Touch touch = Input.GetTouch(0);
					if(touch.phase == TouchPhase.Ended && GUIManager.deploy == Deploy.Nothing)
					{ 
						//shoot rays to the touch point (unless user taps into control menu)
                        if(!GUIManager.IsOnStuff( touch.position))
						{
							screenTapped = true;
						}
					}
				}

				if(screenTapped)
                {
					//reset flag
					screenTapped = false;
					// The ray is built from Input.mousePosition, not from touch.position.
					Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
					RaycastHit hit;
					bool isHit = Physics.Raycast(ray, out hit);
					//check the distance of the hit block from viewer
					if (isHit && ((cameraManager.Mode == CameraMode.Orbital && hit.distance <= grabDistance) || (cameraManager.Mode == CameraMode.Quake)))
                    {
                        //place a block on top of the hit point

                        Vector3 spawnPoint;
                        // A hit on something that is not a block snaps to the ground cell at y -2
                        // with integer x and z. For example, a hit at (2.4, -1.5, -0.6) becomes
                        // (2, -2, -1). A hit on a block uses that block's own position.
                        if (!hit.collider.GetComponent<Block>())
                        {
                            spawnPoint = new Vector3(Mathf.Round(hit.point.x), -2f, Mathf.Round(hit.point.z));
                            spawnPoint = Round(spawnPoint);
                        }
                        else
                        {
                            spawnPoint = hit.collider.transform.position;
                            spawnPoint = Round(spawnPoint);
                        }

                        // Acting takes two taps. The first tap moves the selector to the cell, and
                        // a second tap on the same cell applies the current tool.
                        if (selector.position == spawnPoint)
                        {
                            switch (this.currentTool)
                            {
                                case Tool.PlaceBlock:
                                    //place a new block
                                    GameObject newBlock = this.PlaceBlock(hit);
                                    if (newBlock)
                                    {
                                        selector.position = newBlock.transform.position;
                                        selector.rotation = newBlock.transform.rotation;
                                        this.Select(newBlock.GetComponent<Block>());
                                    }
                                    break;
                                case Tool.PaintBlock:
                                    //color the hitted GameObject
                                    this.PaintBlock(hit);
                                    break;
                            }
                        }
                        else
                        {//not previously selected, select it now
                            if (hit.collider.GetComponent<Block>())
                            {
                                this.Select(hit.collider.GetComponent<Block>());
                            }
                            else
                            {
                                // Selecting empty ground shows the cube selector at that ground
                                // cell.
                                selector.position = spawnPoint;
                                this.selectorName = "Cube-selector";
                                foreach (Transform child in selector.GetComponentsInChildren<Transform>())
                                {
                                    if (child.gameObject.name == this.selectorName)
                                    { //if this is current block selector, enable this selector only
                                        child.GetComponentInChildren<Renderer>().enabled = true;
                                    }
                                    else
                                    {
                                        if ((child.gameObject.name != "Selector"))
                                        { //disable the rest (except the parent 'Selector')
                                            child.GetComponentInChildren<Renderer>().enabled = false;
                                        }
                                    }
                                }
                            }

                            cameraManager.TargetDistance = cameraManager.focusDistance;
                            cameraManager.AdjustDistance = true;
                        }//end of selected block commands
                    }//end of tap in grab mode with hit distance withing tolerance
                    else if (isHit && hit.collider.GetComponent<Block>())
                    {
                        Vector3 spawnPoint;
                        if (!hit.collider.GetComponent<Block>())
                        {
                            spawnPoint = new Vector3(Mathf.Round(hit.point.x), -2f, Mathf.Round(hit.point.z));
                            spawnPoint = Round(spawnPoint);
                        }
                        else
                        {
                            spawnPoint = hit.collider.transform.position;
                            spawnPoint = Round(spawnPoint);
                        }
                        //already selected, show the praphemalia
                        if (hit.collider.GetComponent<Block>())
                        {
                            this.Select(hit.collider.GetComponent<Block>());
                        }
                        else
                        {
                            selector.position = spawnPoint;
                            this.selectorName = "Cube-selector";
                            foreach (Transform child in selector.GetComponentsInChildren<Transform>())
                            {
                                if (child.gameObject.name == this.selectorName)
                                { //if this is current block selector, enable this selector only
                                    child.GetComponentInChildren<Renderer>().enabled = true;
                                }
                                else
                                {
                                    if ((child.gameObject.name != "Selector"))
                                    { //disable the rest (except the parent 'Selector')
                                        child.GetComponentInChildren<Renderer>().enabled = false;
                                    }
                                }
                            }
                        }
                        //adjust camera distance
                        cameraManager.TargetDistance = cameraManager.focusDistance;
                        cameraManager.AdjustDistance = true;
                    }
                    else
                    {//insert block in the empty space

                        if (this.currentTool == Tool.PlaceBlock)
                        {
                            // Takes the point grabDistance along the ray and rounds each axis to a
                            // whole number. Mathf.Round rounds halves to even, so (3.6, 1.2, -7.5)
                            // becomes (4, 1, -8). Cells below y -2 are ignored.
                            Vector3 spawnPoint = ray.GetPoint(grabDistance);
                            spawnPoint.x = Mathf.Round(spawnPoint.x);
                            spawnPoint.y = Mathf.Round(spawnPoint.y);
                            spawnPoint.z = Mathf.Round(spawnPoint.z);
                            spawnPoint = Round(spawnPoint);
                            if (spawnPoint.y >= -2f)
                            {
                                GameObject newBlock = this.PlaceBlock(spawnPoint, Vector3.forward);
                                selector.position = newBlock.transform.position;

                                // Only base and demicube blocks join an aggregate here. Wheels and
                                // reactors placed in the air stay standalone.
                                if (this.currentBlock.GetComponent<Block>().blockType == BlockType.Base ||    //aggregate new base block
                                    this.currentBlock.GetComponent<Block>().blockType == BlockType.DemiCube)  //or demicube block
                                {
                                    AggregateMe(newBlock.GetComponent<Block>());
                                }
                                this.Select(newBlock.GetComponent<Block>());
                            }
                        }//end of insert block check
                    }//end of empty space selection process
                }//end of screen tap check
			}
        }
        else
        {
            onButton = false;
        }
    }

    /// <summary>
    /// The action depends on the selected block's type. InitialRotation is updated after each
    /// rotation because Select and ResetToy restore from it. Nothing happens when no block is
    /// selected.
    /// </summary>
    public void RotateSelectedBlock()
    {
        Block b = this.GetSelectedBlock();
        if (b)
        {
            switch (b.blockType)
            {
                case BlockType.Base:
                    //nothing to do there
                    break;
                case BlockType.DemiCube:
                    //can do it in any case
                    b.transform.Rotate(new Vector3(0, 0, 90));
                    b.InitialRotation = b.transform.rotation;
                    break;
                case BlockType.Reactor:
                    // connectionsFromMe holds the bodies this reactor's own joints point at.
                    // connectionsToMe holds the joints on neighbors, or on their aggregate
                    // parents, that point at the reactor.
                    List<Joint> connectionsToMe = new List<Joint>();
                    List<Rigidbody> connectionsFromMe = new List<Rigidbody>();

                    //unjoin all my connections
                    foreach (Joint joint in b.GetComponents<Joint>())
                    {
                        connectionsFromMe.Add(joint.connectedBody);
                        joint.connectedBody = null;
                    }

                    foreach (Block neighbor in b.neighbors)
                    {
                        // A base or demicube neighbor keeps its joints on its aggregate parent, so
                        // that parent's joints are searched instead.
                        Joint[] joints = neighbor.gameObject.GetComponents<Joint>();
                        if (neighbor.blockType == BlockType.Base || neighbor.blockType == BlockType.DemiCube)
                        {
                            joints = neighbor.transform.parent.GetComponents<Joint>();
                        }

                        foreach (Joint joint in joints)
                        {
                            if (joint.connectedBody == b.GetComponent<Rigidbody>())
                            {
                                connectionsToMe.Add(joint);
                                joint.connectedBody = null;
                            }
                        }
                    }

                    //do the rotation
                    b.transform.Rotate(b.GetReactorRotationVector());
                    b.InitialRotation = b.transform.rotation;

                    //rejoin all connections
                    int i = 0;
                    // Rejoins by position in the list, assuming GetComponents returns the joints
                    // in the same order as during the unjoin loop.
                    foreach (Joint joint in b.GetComponents<Joint>())
                    {
                        joint.connectedBody = connectionsFromMe[i++];
                    }
                    foreach (Joint joint in connectionsToMe)
                    {
                        joint.connectedBody = b.GetComponent<Rigidbody>();
                    }



                    break;
                case BlockType.Wheel:
                    // Reverses the spin and mirrors the wheel's z scale. Torque (0, 40, 0) becomes
                    // (0, -40, 0), and y below zero selects scale z 1.75. This matches the pairing
                    // PlaceBlock uses for a new wheel.
                    b.memoryRelativeTorque = -b.memoryRelativeTorque;
                    if (b.memoryRelativeTorque.y < 0)
                    {
                        b.transform.localScale = new Vector3(-1.75f, 0.25f, 1.75f);
                    }
                    else
                    {
                        b.transform.localScale = new Vector3(-1.75f, 0.25f, -1.75f);
                    }
                    break;
            }
        }
    }

    //selects the block in the given location (if any)
    private void Select(Block block)
    {
        // Uses the stored initial pose, not the live transform, so the selector position stays
        // equal to the block's toyBlocks key.
        selector.position = block.InitialPosition;
        selector.rotation = block.InitialRotation;
        // Reactors and any other type fall through to the cube selector.
        switch (block.blockType)
        {
            case BlockType.Base:
                this.selectorName = "Cube-selector";
                break;
            case BlockType.DemiCube:
                this.selectorName = "Demicube-selector";
                break;
            case BlockType.Wheel:
                this.selectorName = "Wheel-selector";
                break;
            default:
                this.selectorName = "Cube-selector";
                break;
        }
        foreach (Transform child in selector.GetComponentsInChildren<Transform>())
        {
            if (child.gameObject.name == this.selectorName)
            { //if this is current block selector, enable this selector only
                child.GetComponentInChildren<Renderer>().enabled = true;
            }
            else
            {
                if ((child.gameObject.name != "Selector"))
                { //disable the rest (except the parent 'Selector')
                    child.GetComponentInChildren<Renderer>().enabled = false;
                }
            }
        }
    }

    #region "Aggregation stuff"

    /// <summary>
    /// When set is null, creates a new parent tagged "Aggregate" with an Aggregate component and no
    /// rigidbody. Otherwise it reuses set. The object is then reparented and the container's
    /// childrenInProgress is incremented. Returns the parent so callers can queue it in updateMe.
    /// </summary>
    private GameObject UpdateBlockSet(Transform newObjectInSet, Transform set)
    {
        Transform parent;

        // if the set hasn't been created yet, create a new one
        if (set == null)
        {
            parent = new GameObject().transform;
            parent.gameObject.tag = "Aggregate";
            parent.gameObject.AddComponent("Aggregate");
        }
        else parent = set;

        // set the new object's parent to the element set
        newObjectInSet.parent = parent;

        // update the count of objects in the element set
        Aggregate container = parent.gameObject.GetComponent("Aggregate") as Aggregate;
        container.childrenInProgress++;

        return parent.gameObject;
    }

    /// <summary>
    /// A breadth-first walk over neighbor links starting at b. It returns at once if b already sits
    /// in an aggregate.
    /// </summary>
    private void tryToReconnect(Block b)
    {
        if (b.transform.parent && b.transform.parent.tag == "Aggregate")
            return;

        /* if they block is not an aggregate, check its joints to see if
         * it should be an aggregate now
         */
        GameObject parent = null;
        // Every unparented Aggregable block reached is put into one shared aggregate. The first
        // block creates it and queues it with fresh lists. The walk also passes through wheels and
        // reactors, so aggregable blocks beyond them join the same aggregate.
        Queue<Block> queue = new Queue<Block>();
        List<Block> alreadyVisited = new List<Block>();
        queue.Enqueue(b);
        while (queue.Count > 0)
        {
            Block current = queue.Dequeue();
            alreadyVisited.Add(current);
            if (!current.transform.parent)
            {
                if (current.tag == "Aggregable")
                {
                    /* check whether this should be part of a terminal aggregate,
                     * and update it and mark it to be added a rigidbody component
                     * and joints
                     */
                    if (parent)
                        parent = UpdateBlockSet(current.transform, parent.transform);
                    else
                    {
                        parent = UpdateBlockSet(current.transform, null);
                        this.updateMe.Add(parent);
                        bodiesToConnectFrom[parent] = new List<Rigidbody>();
                        bodiesToConnectTo[parent] = new List<Rigidbody>();
                        jointsToCreateFrom[parent] = new List<BlockType>();
                        jointsToCreateTo[parent] = new List<BlockType>();
                    }
                }
                else
                { //if block is not-agregable (R, B or W)
                    //check for joints
                    ConfigurableJoint joint = current.GetComponent<ConfigurableJoint>();
                    // A ConfigurableJoint with no connectedBody is left over from a destroyed
                    // aggregate, and it is removed. If an aggregate exists by then, a replacement
                    // joint from this block to the aggregate is planned: free angular Y means a
                    // wheel joint, otherwise a fixed one. If the aggregate does not exist yet, the
                    // joint is only dropped.
                    if (joint != null && joint.connectedBody == null)
                    {
                        //remove current joint and save the info in order
                        //to create it later
                        if (parent)
                        {
                            //save Rigidbody
                            bodiesToConnectFrom[parent].Add(joint.rigidbody);
                            //save joint type
                            if (joint.angularYMotion == ConfigurableJointMotion.Free)
                                jointsToCreateFrom[parent].Add(BlockType.Wheel);
                            else
                                jointsToCreateFrom[parent].Add(BlockType.Base);
                            DestroyImmediate(joint);
                        }
                        else
                        {
                            DestroyImmediate(joint);
                        }
                    }
                    // This body was a target of a joint on the aggregate DeleteBlock dissolved, so
                    // a fixed joint from the new aggregate to it is planned.
                    if (bufferBodiesJointedFromMe.Contains(current.rigidbody))
                    {
                        //save Rigidbody
                        bodiesToConnectTo[parent].Add(current.rigidbody);
                        //save joint type
                        jointsToCreateTo[parent].Add(BlockType.Base);
                    }
                }
            }
            // check all its neighbors and if they aren't on the queue to be searched
            // nor already visited, enqueue them
            foreach (Block neighbor in current.neighbors)
            {
                // Checking both lists keeps each block from being enqueued twice when several
                // paths lead to it.
                if (!alreadyVisited.Contains(neighbor) && !queue.Contains(neighbor))
                    queue.Enqueue(neighbor);
            }
        }
    }

    /// <summary>
    /// Puts the new block into the aggregate of its first base or demicube neighbor. Aggregates of
    /// any other such neighbors are merged in. Their joints in both directions are recorded as a
    /// type and a body, then destroyed. Update later gives the merged aggregate one rigidbody and
    /// rebuilds the joints. With no aggregable neighbor, a new aggregate is made.
    /// </summary>
    private void AggregateMe(Block block)
    {
        List<ConfigurableJoint> jointsToMe = new List<ConfigurableJoint>();
        List<ConfigurableJoint> jointsFromMe = new List<ConfigurableJoint>();

        //aggregate block to all block aggregates in physical contact
        List<Transform> beingExplored = new List<Transform>();
        List<GameObject> gameObjectsToDestroy = new List<GameObject>();
        Transform parent = null;
        foreach (Block b in block.neighbors)
        {
            if (b.blockType == BlockType.Base || b.blockType == BlockType.DemiCube)
            {
                if (parent)
                {
                    /* check for other block aggregates that must be
					 * connected to this cube
					 */
                    if (parent != b.transform.parent)
                    {
                        Transform neighborParent = b.transform.parent;
                        // beingExplored keeps an aggregate touched by several neighbors from being
                        // merged or read twice.
                        if (!beingExplored.Contains(neighborParent))
                        {
                            //save its Joints
                            jointsToMe.AddRange(neighborParent.GetComponent<Aggregate>().GetJointsToMe());
                            jointsFromMe.AddRange(neighborParent.GetComponents<ConfigurableJoint>());
                            beingExplored.Add(neighborParent);
                            //iterate over all the blocks of the aggregate referenced by 'neighborParent'
                            List<Transform> children = new List<Transform>(neighborParent.childCount);
                            foreach (Transform blk in neighborParent)
                            {
                                children.Add(blk);
                            }
                            foreach (Transform blk in children)
                            {
                                blk.parent = parent;
                            }
                            //mark for deletion the empty aggregate
                            gameObjectsToDestroy.Add(neighborParent.gameObject);
                        }
                    }
                }
                else
                {
                    parent = b.transform.parent;
                    if (!beingExplored.Contains(parent))
                    {
                        //save its joints
                        jointsToMe.AddRange(parent.GetComponent<Aggregate>().GetJointsToMe());
                        jointsFromMe.AddRange(parent.GetComponents<ConfigurableJoint>());
                        beingExplored.Add(parent);
                    }
                }
            }
        }
        //aggregate the current block
        GameObject parentGameObject = UpdateBlockSet(block.transform, parent);
        this.updateMe.Add(parentGameObject);

		// These assignments replace any lists already pending for this aggregate, so only the
		// joints gathered here get rebuilt.
		this.jointsToCreateFrom[parentGameObject] = new List<BlockType>(jointsToMe.Count);
		this.jointsToCreateTo[parentGameObject] = new List<BlockType>(jointsFromMe.Count);
		this.bodiesToConnectFrom[parentGameObject] = new List<Rigidbody>(jointsToMe.Count);
		this.bodiesToConnectTo[parentGameObject] = new List<Rigidbody>(jointsFromMe.Count);

		//save info about joints
		foreach (ConfigurableJoint j in jointsToMe)
        {
            // Locked angular Y is recorded as Base, otherwise as Wheel. Reactor joints are fully
            // locked, so they come back as Base joints, which createJoint configures identically.
            if (j.angularYMotion == ConfigurableJointMotion.Locked)
                this.jointsToCreateFrom[parentGameObject].Add(BlockType.Base);
            else
                this.jointsToCreateFrom[parentGameObject].Add(BlockType.Wheel);
            this.bodiesToConnectFrom[parentGameObject].Add(j.rigidbody);
        }
        foreach (ConfigurableJoint j in jointsFromMe)
        {
            if (j.angularYMotion == ConfigurableJointMotion.Locked)
                this.jointsToCreateTo[parentGameObject].Add(BlockType.Base);
            else
                this.jointsToCreateTo[parentGameObject].Add(BlockType.Wheel);
            this.bodiesToConnectTo[parentGameObject].Add(j.connectedBody);
        }

        //remove all associated joints
        foreach (ConfigurableJoint j in jointsToMe)
        {
            DestroyImmediate(j);
        }
        foreach (ConfigurableJoint j in jointsFromMe)
        {
            DestroyImmediate(j);
        }
        foreach (Joint j in parentGameObject.GetComponents<Joint>())
        { //only if current aggregate is recycled
            DestroyImmediate(j);
        }
        // The old rigidbody is removed so that Update adds a fresh one whose mass matches the new
        // child count.
        DestroyImmediate(parentGameObject.rigidbody);

		//remove the GameObjects of the merged aggregations
        foreach (GameObject go in gameObjectsToDestroy)
        {
            DestroyImmediate(go);
        }
    }

    #endregion

    public void DeleteSelectedBlock()
    {
        this.DeleteBlock(this.GetSelectedBlock());
    }

    private void DeleteBlock(RaycastHit hit)
    {
        this.DeleteBlock(hit.collider.GetComponent<Block>());
    }

    /// <summary>
    /// Null is ignored. An aggregated block dissolves its whole aggregate and rebuilds aggregates
    /// from the remaining pieces. Any other block only loses the neighbor joints that point at it.
    /// In both cases the block is unlinked from its neighbors and removed from toyBlocks.
    /// </summary>
    private void DeleteBlock(Block block)
    {
		if (block == null)
			return;
		//this mely make that a block with a deleted neighbor is marked
		//to search for new aggregates, but since the deletion process
		//is schedualed, the search will not hapen before looping on all
		//the neighbors of the block being deleted
        if (block && block.transform.parent && block.tag == "Aggregable")
        {
            //save joints
			foreach (Joint j in block.transform.parent.GetComponents<Joint>())
			{ 
				// Remembers every body the aggregate was jointed to, so tryToReconnect can plan
				// joints from the rebuilt aggregates back to them.
				bufferBodiesJointedFromMe.Add(j.connectedBody);
			}

			// A snapshot of the neighbors, used for reconnection after the links have been
			// removed.
			Block[] neighbors = block.neighbors.ToArray();
            /* cleanup joints to itself of all its neighbors and remove
             * it from the neighbor list to avoid merging it with some
             * aggregate when updating the structure
             */
			foreach (Block neighbor in block.neighbors)
            {
                // Only the first Joint on each neighbor is checked against the aggregate's
                // rigidbody.
                Joint joint = neighbor.GetComponent<Joint>();
                if (joint && joint.connectedBody == block.transform.parent.rigidbody)
					DestroyImmediate(joint);
                neighbor.neighbors.Remove(block);
            }
            Aggregate parent = block.transform.parent.GetComponent<Aggregate>();
			//remove parent of all the blocks of current aggregate
			parent.transform.DetachChildren();
            DestroyImmediate(parent.gameObject);
            /* try to search for new aggregates in the structure of blocks
             * only for those attached to a B or a D
             */
            foreach (Block neighbor in neighbors)
            {
                // Reconnection starts only from base or demicube neighbors. The walk reaches the
                // rest of each connected piece.
                if (neighbor.blockType == BlockType.Base || neighbor.blockType == BlockType.DemiCube)
                    this.tryToReconnect(neighbor);
            }
        }
        else if (block)
        {
            //cleanup joints of all its neighbors and remove
            //it from the neighbor list to avoid movinf idexes on
            //a loop over the neighbors of the block being deleted
			foreach (Block neighbor in block.neighbors)
            {
                // A non-aggregable neighbor holds its own joints. An aggregable neighbor's joints
                // live on its aggregate parent.
                if (neighbor.tag == "Non-aggregable")
                {
					//check if any is the neighbor's joints
                    Joint[] joints = neighbor.GetComponents<Joint>();
					foreach (Joint j in joints)
					{
						if(j && j.connectedBody == block.rigidbody)
						{
							DestroyImmediate(j);
						}
					}
                }
                else
                {
					//check if any is the aggregate's patrent
                    Joint[] joints = neighbor.transform.parent.GetComponents<Joint>();
					foreach (Joint j in joints)
					{
						if(j && j.connectedBody == block.rigidbody)
						{
							DestroyImmediate(j);
						}
					}
                }
                neighbor.neighbors.Remove(block);
            }
        }

		//remove the block
		if (block)
		{
			// The key is the rounded current position of the block.
			toyBlocks.Remove(Round(block.transform.position));
			block.makeDisappear();
		}
		// Destroy is deferred, so the aggregate can still be read during this frame.
		if (block.transform.parent && block.transform.parent.childCount == 1)//delete aggregate view if empty
			Destroy(block.transform.parent.gameObject);
		else//otherwise just break the link between block and its parent
			block.transform.parent = null;

		// Re-applies the current mode to every tagged object, including aggregates rebuilt above.
		this.SetPause(paused);
    }

    /// <summary>
    /// The flag is read the opposite way to its name: true starts the simulation, and false stops
    /// it and restores every block's pose through ResetToy.
    /// </summary>
    public void PlayPause(bool pause)
    {
        if (pause)
        {
            SetPause(false);
        }
        else
        {
			ResetToy();
        }
    }

	private void SetPause(bool pause)
    {
		// While paused, layer-0 objects ignore collisions with each other.
		Physics.IgnoreLayerCollision(0, 0, pause);//enable collisions if pause set to false
        paused = pause;
        // Gravity is on only while running. Aggregates without a rigidbody yet are skipped, and
        // each Block gets the same pause state.
        foreach (GameObject aggregate in GameObject.FindGameObjectsWithTag("Aggregate"))
        {
            if (aggregate.GetComponent<Rigidbody>())
            {
                aggregate.GetComponent<Rigidbody>().useGravity = !pause;
            }
        }
        foreach (GameObject nonAggregable in GameObject.FindGameObjectsWithTag("Non-aggregable"))
        {
            (nonAggregable.GetComponent("Block") as Block).SetPause(pause);
        }
        foreach (GameObject aggregable in GameObject.FindGameObjectsWithTag("Aggregable"))
        {
            (aggregable.GetComponent("Block") as Block).SetPause(pause);
        }
    }

    public void Clear()//remove all blocks in the world
    {

        #region "Aggregation-related stuff"

        // Pending work is dropped first, so Update never touches objects destroyed below.
        // NextBlockId is not reset.
        this.updateMe.Clear();
        bodiesToConnectFrom.Clear();
        jointsToCreateFrom.Clear();
        bodiesToConnectTo.Clear();
        jointsToCreateTo.Clear();
        this.bufferBodiesJointedFromMe.Clear();
		     
		#endregion

        foreach (GameObject aggregate in GameObject.FindGameObjectsWithTag("Aggregate"))
        {
            Destroy(aggregate);
        }
        foreach (GameObject nonAggregable in GameObject.FindGameObjectsWithTag("Non-aggregable"))
        {
            Destroy(nonAggregable);
        }
        foreach (GameObject aggregable in GameObject.FindGameObjectsWithTag("Aggregable"))
        {
            Destroy(aggregable);
        }
        this.toyBlocks.Clear();
    }

    /// <summary>
    /// Pauses first, then restores poses. UpdateBlockSet creates aggregates at the origin with no
    /// rotation, so putting them back there returns their children to their placement positions.
    /// Non-aggregable blocks go back to their stored initial pose. Velocities are zeroed in both
    /// cases.
    /// </summary>
    private void ResetToy()
    {
        SetPause(true);//stop the toy
        //reset the position of blocks
        foreach (GameObject aggregate in GameObject.FindGameObjectsWithTag("Aggregate"))
        {
            aggregate.transform.position = Vector3.zero;
            aggregate.transform.rotation = Quaternion.identity;
            aggregate.rigidbody.velocity = Vector3.zero;
            aggregate.rigidbody.angularVelocity = Vector3.zero;
        }
        foreach (GameObject nonAggregable in GameObject.FindGameObjectsWithTag("Non-aggregable"))
        {
            nonAggregable.transform.position = (nonAggregable.GetComponent("Block") as Block).InitialPosition;
            nonAggregable.transform.rotation = (nonAggregable.GetComponent("Block") as Block).InitialRotation;
            nonAggregable.rigidbody.velocity = Vector3.zero;
            nonAggregable.rigidbody.angularVelocity = Vector3.zero;
        }
    }

    #region Painting

    private void PaintBlock(RaycastHit hit)
    {
        // Passes null along when the collider has no Block, and the next overload then does
        // nothing.
        this.PaintBlock(hit.collider.gameObject.GetComponent<Block>());
    }

    /// <summary>
    /// Records the color index, then switches renderers that use Diffuse to the transparent shader
    /// for a transparent color, or back for an opaque one. Renderers using any other shader are
    /// left alone.
    /// </summary>
    private void PaintBlock(Block b)
    {
        if (!b)
        {
            return;
        }
        b.ColorIndex = currentColorIndex;
        
        if (GUIManager.isTransparentColor(currentColorIndex) )
        {
            foreach (Renderer rend in b.GetComponentsInChildren<Renderer>())
            {
                if (rend.material.shader == shaderDiffuse) {
                    rend.material.shader =shaderTransparentDiffuse;
                }
            }
        }
        else
        {
            foreach (Renderer rend in b.GetComponentsInChildren<Renderer>())
            {
                if (rend.material.shader == shaderTransparentDiffuse)
                {
                    rend.material.shader = shaderDiffuse;
                }
            }
        }
    }

    //overloads PaintBlock with an index as second parameter for setting a specific color
    public void PaintBlock(Block b, int colorIndex)
    {
        if (b)
        {
            b.ColorIndex = colorIndex;
        }

        if (GUIManager.isTransparentColor(colorIndex))
        {
            foreach (Renderer rend in b.GetComponentsInChildren<Renderer>())
            {
                if (rend.material.shader == shaderDiffuse)
                {
                    rend.material.shader = shaderTransparentDiffuse;
                }
            }
        }
        else
        {
            foreach (Renderer rend in b.GetComponentsInChildren<Renderer>())
            {
                if (rend.material.shader == shaderTransparentDiffuse)
                {
                    rend.material.shader = shaderDiffuse;
                }
            }
        }
    }

    #endregion

    /// <summary>
    /// Places currentBlock against the hit face and wires its joints for its type. Returns null
    /// when the cell is below ground or already taken.
    /// </summary>
    private GameObject PlaceBlock(RaycastHit hit)
    {
        Vector3 spawnPoint = hit.collider.transform.position + hit.normal.normalized;
        // The rounded face normal sets which way the new block faces.
        Vector3 direction = Round(hit.normal);

        //if not touching terminal block, use touched block's mounting-point
        Block block = hit.collider.gameObject.GetComponent("Block") as Block;
        if (block != null)
        {
            // A touched block supplies its own mount point in the direction of the hit normal.
            spawnPoint = block.GetMountPoint(hit.normal);
        }
        else
        {//otherwise, use ground's mounting-point
            // A ground hit snaps to integer x and z at y -1, one cell above the ground selection
            // height. For example, a hit at (2.4, -1.5, 0.6) gives (2, -1, 1).
            spawnPoint = new Vector3(Mathf.Round(hit.point.x), -1f, Mathf.Round(hit.point.z));
        }
        spawnPoint = Round(spawnPoint);//would be needed for touched block

        if (spawnPoint.y < -1.5f || toyBlocks.ContainsKey(Round(spawnPoint)))
        {
            return null;
        }

        //place new block
        GameObject newBlock = PlaceBlock(spawnPoint, direction);
        Block newB = newBlock.GetComponent<Block>();
        // Links are made both ways so both blocks see the new contact.
        this.UpdateNeighbors(newB);
        if (block)
        {
            this.UpdateNeighbors(block);
        }

        switch (newB.blockType)
        {
            case BlockType.Base:
            case BlockType.DemiCube:
                //check the terminal being touched
                bool inChainReaction = true;
                // Touching a wheel or a reactor does not merge aggregates. Instead the new block
                // becomes an aggregate of its own with a sleeping rigidbody of mass 1, and its
                // joint is built right away.
                if ((block) && //if touched block exists
                    (block.blockType == BlockType.Wheel || block.blockType == BlockType.Reactor))//but is not aggregable (no chain is created)
                {
                    inChainReaction = false;
                }
                if (inChainReaction)
                {
                    //process chain reaction in the terminal-block chain (base, wheels)
                    this.AggregateMe(newB);
                }
                else
                {
                    //make the newly created block an aggregate by its own
                    GameObject parentGameObject = this.UpdateBlockSet(newBlock.transform, null);
                    Rigidbody rb = parentGameObject.AddComponent<Rigidbody>();
                    rb.useGravity = false;
                    rb.mass = 1f;
                    rb.Sleep();
                    if (block)
                    {
                        // When a wheel is touched on its bottom face, the joint goes on the wheel
                        // with free angular Y, so the wheel keeps spinning. Otherwise the
                        // aggregate is fixed to the touched body.
                        if (block.blockType == BlockType.Wheel && hit.normal == -block.transform.up)//i.e. touched a block's bottom
                        { //join wheel to the new block directly
                            createJoint(hit.rigidbody, parentGameObject.rigidbody, BlockType.Wheel);
                        }
                        else
                        {//use joint for agregates
                            createJoint(parentGameObject.rigidbody, hit.rigidbody, BlockType.Base);
                        }
                    }
                }
                //in case of new base or demicube block, create a joint to the new parent gameobject of a Reactor
                GameObject beingAdded = newBlock.transform.parent.gameObject;
                if (!this.updateMe.Contains(beingAdded))
                {
                    this.updateMe.Add(beingAdded);
                    this.jointsToCreateTo[beingAdded] = new List<BlockType>();
                    this.bodiesToConnectTo[beingAdded] = new List<Rigidbody>();
                }
                foreach (Block neighbor in newB.neighbors)
                {
                    if (neighbor.blockType == BlockType.Reactor)
                    {
                        // Each reactor neighbor gets a fully locked joint from the aggregate,
                        // built on the next Update.
                        this.bodiesToConnectTo[beingAdded].Add(neighbor.rigidbody);
                        this.jointsToCreateTo[beingAdded].Add(BlockType.Reactor);
                    }
                }
                break;
            case BlockType.Wheel:
                // hit.rigidbody is the body the hit collider belongs to, which for a block inside
                // an aggregate is the aggregate's body.
                createJoint(newBlock.rigidbody, hit.rigidbody, BlockType.Wheel);                
                break;
            case BlockType.Reactor:
                //make contact agregates as its children
                List<Transform> enqueued = new List<Transform>();
                foreach (Block neighbor in newB.neighbors)
                {
                    if (neighbor.tag == "Aggregable" && !enqueued.Contains(neighbor.transform.parent))
                    {
                        enqueued.Add(neighbor.transform.parent);
                        createJoint(neighbor.transform.parent.gameObject.rigidbody, newBlock.rigidbody, BlockType.Reactor);
                    }
                    else if (neighbor.tag == "Non-aggregable")
                    {
						createJoint(neighbor.rigidbody, newBlock.rigidbody, BlockType.Reactor);
                    }
                }
                break;
        }
        if (newBlock.rigidbody)
            newBlock.rigidbody.Sleep();

        return newBlock;
    }

    /// <summary>
    /// Adds a ConfigurableJoint to from and connects it to to. A wheel joint locks everything
    /// except rotation about local Y, the axis the wheel's constant torque turns. Reactor and Base
    /// joints are identical and fully locked. Other types create no joint.
    /// </summary>
    public void createJoint(Rigidbody from, Rigidbody to, BlockType type)
    {
        switch (type)
        {
            case BlockType.Wheel:
                ConfigurableJoint toJoint = from.gameObject.AddComponent("ConfigurableJoint") as ConfigurableJoint;
                toJoint.connectedBody = to;
                toJoint.xMotion = ConfigurableJointMotion.Locked;
                toJoint.yMotion = ConfigurableJointMotion.Locked;
                toJoint.zMotion = ConfigurableJointMotion.Locked;
                toJoint.angularXMotion = ConfigurableJointMotion.Locked;
                toJoint.angularYMotion = ConfigurableJointMotion.Free;
                toJoint.angularZMotion = ConfigurableJointMotion.Locked;
                break;
            case BlockType.Reactor:
                //lock all degrees of freedom
                ConfigurableJoint reactorJoint = from.gameObject.AddComponent("ConfigurableJoint") as ConfigurableJoint;
                reactorJoint.connectedBody = to;
                reactorJoint.xMotion = ConfigurableJointMotion.Locked;
                reactorJoint.yMotion = ConfigurableJointMotion.Locked;
                reactorJoint.zMotion = ConfigurableJointMotion.Locked;
                reactorJoint.angularXMotion = ConfigurableJointMotion.Locked;
                reactorJoint.angularYMotion = ConfigurableJointMotion.Locked;
                reactorJoint.angularZMotion = ConfigurableJointMotion.Locked;
                break;
            case BlockType.Base:
                ConfigurableJoint baseJoint = from.gameObject.AddComponent("ConfigurableJoint") as ConfigurableJoint;
                baseJoint.connectedBody = to;
                baseJoint.xMotion = ConfigurableJointMotion.Locked;
                baseJoint.yMotion = ConfigurableJointMotion.Locked;
                baseJoint.zMotion = ConfigurableJointMotion.Locked;
                baseJoint.angularXMotion = ConfigurableJointMotion.Locked;
                baseJoint.angularYMotion = ConfigurableJointMotion.Locked;
                baseJoint.angularZMotion = ConfigurableJointMotion.Locked;
                break;
        }
    }

    /// <summary>
    /// Instantiates currentBlock at the rounded position, facing direction. It sets the id and
    /// color, applies type-specific forces, records the initial pose and registers the block in
    /// toyBlocks. This overload does no occupancy check itself.
    /// </summary>
    private GameObject PlaceBlock(Vector3 pos, Vector3 direction)
    {
        Vector3 spawnPoint = Round(pos);
        GameObject newBlock = (GameObject)Instantiate(currentBlock, spawnPoint, Quaternion.LookRotation(Round(direction)));
        Block block = newBlock.GetComponent("Block") as Block;
        block.BlockId = this.NextBlockId;

        block.ColorIndex = currentColorIndex;

        // A fresh instance starts with the prefab's shader, so only the switch to transparent is
        // needed here.
        if(GUIManager.isTransparentColor(currentColorIndex))
        {
            foreach (Renderer rend in block.GetComponentsInChildren<Renderer>())
            {
                if (rend.material.shader == shaderDiffuse)
                {
                    rend.material.shader = shaderTransparentDiffuse;
                }
            }
        }
        
        switch (block.blockType)
        {
            case BlockType.Wheel:
                newBlock.transform.rotation =
                    Quaternion.LookRotation(Round(direction)) *
                    Quaternion.AngleAxis(90, Vector3.forward) *
                    Quaternion.AngleAxis(90, Vector3.right);
                // The x axis is checked before z. A positive side gives torque +40 with z scale
                // -1.75, and a negative side gives -40 with +1.75. An up or down direction keeps
                // the prefab's values.
                if (direction.x > 0)
                {
                    newBlock.constantForce.relativeTorque = new Vector3(0, 40, 0);
                    newBlock.transform.localScale = new Vector3(-1.75f, 0.25f, -1.75f);
                }
                else if (direction.x < 0)
                {
                    newBlock.constantForce.relativeTorque = new Vector3(0, -40, 0);
                    newBlock.transform.localScale = new Vector3(-1.75f, 0.25f, 1.75f);
                }
                else if (direction.z > 0)
                {
                    newBlock.constantForce.relativeTorque = new Vector3(0, 40, 0);
                    newBlock.transform.localScale = new Vector3(-1.75f, 0.25f, -1.75f);
                }
                else if (direction.z < 0)
                {
                    newBlock.constantForce.relativeTorque = new Vector3(0, -40, 0);
                    newBlock.transform.localScale = new Vector3(-1.75f, 0.25f, 1.75f);
                }
                break;
            case BlockType.Reactor:
                // A constant push along the reactor's local Y axis.
                newBlock.constantForce.relativeForce = new Vector3(0, 40, 0);
                break;
           }

        // Select and ResetToy read these values back, and the toyBlocks key comes from the same
        // rounded point.
        block.InitialPosition = spawnPoint;
        block.InitialRotation = newBlock.transform.rotation;
        toyBlocks[Round(spawnPoint)] = block;
        block.makeAppear();

        return newBlock;
    }

    /// <summary>
    /// Rounds each axis to two decimals, so nearly equal floats map to the same toyBlocks key. For
    /// example, (1.004, -0.999, 2.3456) becomes (1, -1, 2.35).
    /// </summary>
    public static Vector3 Round(Vector3 vector)
    {
        return new Vector3((float)System.Math.Round(vector.x, 2), (float)System.Math.Round(vector.y, 2), (float)System.Math.Round(vector.z, 2));
    }

	/// adds to the blocks dictionary the block 'b', then the rest
	/// of the functions of this class would be able to know about
	/// it
	public void AddToDictionary(Block b)
	{
		// Overwrites any block already at the cell. Neighbor links are not updated here;
		// ReconstructTopology does that.
		toyBlocks[Round(b.transform.position)] = b;
	}
	
    /// <summary>
    /// Rebuilds neighbor links for every registered block, then regroups loose aggregable blocks.
    /// tryToReconnect returns early for blocks already under an aggregate.
    /// </summary>
    public void ReconstructTopology()
    {
        //update all the neighbors list
        foreach (KeyValuePair<Vector3, Block> pair in toyBlocks)
        {
            UpdateNeighbors(pair.Value);
        }

        //reorganize aggregations in case of errors
        foreach (GameObject aggregable in GameObject.FindGameObjectsWithTag("Aggregable"))
        {
            this.tryToReconnect(aggregable.GetComponent<Block>());
        }
    }

    public void UpdateAllNeighbors()
    {
        foreach (KeyValuePair<Vector3, Block> pair in toyBlocks)
        {
            UpdateNeighbors(pair.Value);//update neighbors
        }
    }

    /// <summary>
    /// Looks up a block at each of b's mount points and links the pair both ways. The Contains
    /// check prevents duplicate links. Links are only ever added here, never removed.
    /// </summary>
    private void UpdateNeighbors(Block b)
    {
        Vector3[] mountPoints = b.GetMountPoints();
        foreach (Vector3 v in mountPoints)//search a neighbor in every direction
        {
            if (toyBlocks.ContainsKey(Round(v)) && !b.neighbors.Contains(toyBlocks[Round(v)]))
            {
                b.neighbors.Add(toyBlocks[Round(v)]);
                toyBlocks[Round(v)].neighbors.Add(b);
            }
        }
    }

    /// <summary>
    /// Returns null when the selector is on an empty ground cell.
    /// </summary>
    public Block GetSelectedBlock()
    {
        if (toyBlocks.ContainsKey(Round(selector.position)))
        {
            return toyBlocks[Round(selector.position)];
        }
        else//should not happen
        {
            return null;
        }
    }

    /// <summary>
    /// Walks every block connected to the selection and returns the center of their bounding box,
    /// which starts at the selector position. For blocks spanning x 0 to 4, the center x is 2. A
    /// block must be selected.
    /// </summary>
    public Vector3 GetCenterOfSelectedBlocks()
    {
        Block block = this.GetSelectedBlock();

        List<Transform> transformList = new List<Transform>();
        Queue<Transform> queue = new Queue<Transform>();
        queue.Enqueue(block.transform);
        while (queue.Count > 0)
        {
            Transform current = queue.Dequeue();
            transformList.Add(current);
            foreach (Block neighbor in current.GetComponent<Block>().neighbors)
            {
                if (!transformList.Contains(neighbor.transform) && !queue.Contains(neighbor.transform))
                    queue.Enqueue(neighbor.transform);
            }
        }

        Vector3 min = this.selector.position, max = min;

        foreach (Transform t in transformList)
        {
            max.x = t.position.x > max.x ? t.position.x : max.x;
            max.y = t.position.y > max.y ? t.position.y : max.y;
            max.z = t.position.z > max.z ? t.position.z : max.z;

            min.x = t.position.x < min.x ? t.position.x : min.x;
            min.y = t.position.y < min.y ? t.position.y : min.y;
            min.z = t.position.z < min.z ? t.position.z : min.z;
        }
        return (max + min) * 0.5f;
    }

    public Block NextBlock()
    {
        if (this.toyBlocks.Count == 0)
        {
            return null;
        }
        // Wrapping first keeps the index valid after deletions. With 3 blocks and an index of 5,
        // it becomes 2. The order follows the dictionary's value enumeration.
        this.nextBlockIndex %= this.toyBlocks.Count;
        Block[] blocks = new Block[this.toyBlocks.Count];
        this.toyBlocks.Values.CopyTo(blocks, 0);
        return blocks[this.nextBlockIndex++];
    }

    public void CenterToNextBlock()
    {
        Block block = this.NextBlock();
        if (block)
        {
            // Uses the live position, not the initial one.
            this.selector.position = block.transform.position;
        }
    }

    /// <summary>
    /// Puts every block connected to the selection under one new GameObject. Non-aggregable blocks
    /// are reparented directly, and aggregable ones move through their aggregate parent. Returns
    /// null when nothing is selected.
    /// </summary>
    public GameObject GetSuperAggregate()
    {
        Block block = this.GetSelectedBlock();
        if (!block)
        {
            return null;
        }
        GameObject aggregate = new GameObject();
        Block b;
        List<Block> beingExplored = new List<Block>();
        Queue<Block> queue = new Queue<Block>();
        queue.Enqueue(block);
        while (queue.Count > 0)
        {
            b = queue.Dequeue();
            beingExplored.Add(b);
            if (b.tag == "Non-aggregable")
            {
                b.transform.parent = aggregate.transform;
            }
            else
            {
                // An aggregate reached through several of its blocks is simply reparented to the
                // same root again.
                b.transform.parent.parent = aggregate.transform;
            }
            foreach (Block neighbor in b.neighbors)
            {
                if (!beingExplored.Contains(neighbor) && !queue.Contains(neighbor))
                    queue.Enqueue(neighbor);
            }
        }
        return aggregate;
    }
}
