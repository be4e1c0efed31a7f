/*
 * One block of a toy: it holds its type, neighbors, color, id and initial pose for other code to
 * set and read. Its mount-point helpers give grid cells one unit from its center. Pausing zeroes
 * its ConstantForce and turns off gravity, while the memory fields keep the force values so
 * unpausing restores them. Start copies the force into those fields before the first SetPause.
 */
using UnityEngine;
using System.Collections.Generic;

public class Block : MonoBehaviour {

    public BlockType blockType;
    public List<Block> neighbors = new List<Block>();
    public Vector3 memoryRelativeForce;
    public Vector3 memoryRelativeTorque;

    private int colorIndex;
    private int blockId;
    private Vector3 initialPosition;
    private Quaternion initialRotation;

    #region Getter/Setter

    public int ColorIndex
    {
        get { return colorIndex; }
        set
        {
            colorIndex = value;
            // Recolors every renderer on the block and its children. The index is stored even when
            // there is no renderer.
            foreach (Renderer rend in GetComponentsInChildren<Renderer>())
            {
                rend.material.color = GUIManager.GetColor(value);
            }
        }
    }

    public int BlockId
    {
        get { return blockId; }
        set { blockId = value; }
    }

    public Vector3 InitialPosition
    {
        get { return initialPosition; }
        set { initialPosition = value; }
    }

    public Quaternion InitialRotation
    {
        get { return initialRotation; }
        set { initialRotation = value; }
    }

    #endregion

    void Start()
    {
        //remember what was put on the constant force while the toy is edited
        if (constantForce)
        {
            memoryRelativeForce = constantForce.relativeForce;
            memoryRelativeTorque = constantForce.relativeTorque;
        }
        SetPause(BlocksManager.IsPaused());
    }

    //the six grid cells touching the block's faces
    public Vector3[] GetMountPoints()
    {
        return new Vector3[] {
            transform.position + Vector3.right, transform.position + Vector3.left,
            transform.position + Vector3.up, transform.position + Vector3.down,
            transform.position + Vector3.forward, transform.position + Vector3.back
        };
    }

    //the grid cell beyond the face with the given normal
    public Vector3 GetMountPoint(Vector3 normal)
    {
        // Rounding snaps a slightly off normal to a unit grid step; for example, (0.0001, 0.9999,
        // 0) becomes (0, 1, 0), which gives the cell directly above.
        return transform.position + new Vector3(Mathf.Round(normal.x), Mathf.Round(normal.y), Mathf.Round(normal.z));
    }

    //a quarter turn, so that the reactor's thrust points another way
    public Vector3 GetReactorRotationVector()
    {
        return new Vector3(90, 0, 0);
    }

    public void makeAppear()
    {
        foreach (Renderer rend in GetComponentsInChildren<Renderer>())
        {
            rend.enabled = true;
        }
    }

    /// <summary>
    /// Unlike makeAppear, which only enables renderers, this removes the whole object.
    /// </summary>
    public void makeDisappear()
    {
        Destroy(gameObject);
    }

    public void SetPause(bool pause)
    {
        if (constantForce)
        {
            // The memory fields are left as they are, so unpausing restores the force recorded in
            // Start.
            constantForce.relativeForce = pause ? Vector3.zero : memoryRelativeForce;
            constantForce.relativeTorque = pause ? Vector3.zero : memoryRelativeTorque;
        }
        if (rigidbody)
        {
            // Unpausing turns gravity on for any block with a Rigidbody, including the wheel and
            // reactor, whose prefabs start with it off.
            rigidbody.useGravity = !pause;
        }
    }
}
