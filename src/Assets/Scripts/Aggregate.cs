/*
 * Marks an object as an aggregate and finds the ConfigurableJoints on other objects that are
 * connected to its Rigidbody. childrenInProgress is a public counter that nothing here changes.
 */
using UnityEngine;
using System.Collections.Generic;

public class Aggregate : MonoBehaviour {

    public int childrenInProgress;

    //the joints of other objects whose connected body is this aggregate's rigidbody
    public List<ConfigurableJoint> GetJointsToMe()
    {
        List<ConfigurableJoint> jointsToMe = new List<ConfigurableJoint>();
        // Without a Rigidbody, the comparison below would match every joint whose connectedBody is
        // null.
        if (!rigidbody)
        {
            return jointsToMe;
        }
        foreach (ConfigurableJoint joint in FindObjectsOfType<ConfigurableJoint>())
        {
            if (joint.gameObject != gameObject && joint.connectedBody == rigidbody)
            {
                jointsToMe.Add(joint);
            }
        }
        return jointsToMe;
    }
}
