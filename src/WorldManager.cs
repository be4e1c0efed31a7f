/*
 * Builds the ground from a 5 by 5 grid of planeTemplate copies at height -1.5, spaced 20 units
 * from -40 to 40 on x and z and parented under tilesParent. Start calls Reset once.
 */
using UnityEngine;
using System.Collections.Generic;

public class WorldManager : MonoBehaviour {

    public GameObject planeTemplate;
    public Transform tilesParent;
    List<GameObject> tiles;
    
    void Start() {
        Reset();
    }
    
    public void Reset() {
        tiles = new List<GameObject>();
        Vector3 planepos = new Vector3(0f, -1.5f, 0f);
        for(int i = -40;i <= 40;i += 20) {
            for(int j = -40;j <= 40;j += 20) {
                planepos.x = i;
                planepos.z = j;
                GameObject plane = GameObject.Instantiate(planeTemplate, planepos, Quaternion.identity) as GameObject;
                tiles.Add(plane);
                plane.transform.parent = tilesParent;
            }
        }

    }
    
    
}
