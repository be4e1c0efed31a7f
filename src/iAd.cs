/*
 * Unity component whose Start, Update and OnApplicationQuit callbacks have empty bodies.
 */
using UnityEngine;

public class iAd : MonoBehaviour {

	void Start () {
	}
	
	void Update () {
	
	}
	
	void OnApplicationQuit () {
	}	
	
}
