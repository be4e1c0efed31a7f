// Stand-in for the Unity engine (not Unity itself): bodies, forces, joints, box colliders and raycasts; no simulation.
using System;

namespace UnityEngine
{
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic }

    public enum ConfigurableJointMotion { Locked, Limited, Free }

    public class Rigidbody : Component
    {
        public bool useGravity = true;
        public float mass = 1f;
        public CollisionDetectionMode collisionDetectionMode;
        public Vector3 velocity;
        public Vector3 angularVelocity;

        /// <summary>
        /// This does nothing in the stub, whereas Unity puts the body to sleep.
        /// </summary>
        public void Sleep() {}
    }

    public class ConstantForce : Component
    {
        public Vector3 relativeForce;
        public Vector3 relativeTorque;
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody;
    }

    public class ConfigurableJoint : Joint
    {
        public ConfigurableJointMotion xMotion;
        public ConfigurableJointMotion yMotion;
        public ConfigurableJointMotion zMotion;
        public ConfigurableJointMotion angularXMotion;
        public ConfigurableJointMotion angularYMotion;
        public ConfigurableJointMotion angularZMotion;
    }

    // a box: size times the object's scale, centred on the object
    public class Collider : Component
    {
        /// <summary>
        /// In Unity the base Collider has no size; only BoxCollider does. Here every collider is a
        /// box.
        /// </summary>
        public Vector3 size = Vector3.one;

        // the collider's own Rigidbody, or its parent's
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t; t = t.parent)
                {
                    if (t.rigidbody)
                    {
                        return t.rigidbody;
                    }
                }
                return null;
            }
        }
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 GetPoint(float distance) { return origin + direction * distance; }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
        public Rigidbody rigidbody;
    }

    public static class Physics
    {
        public static int solverIterationCount = 6;

        /// <summary>
        /// This is empty here, so layers never change what collides, unlike Unity.
        /// </summary>
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore) {}

        // the nearest hit of the ray on the boxes of the live colliders
        public static bool Raycast(Ray ray, out RaycastHit hit)
        {
            hit = new RaycastHit();
            float best = float.MaxValue;
            // Every collider is tested as an oriented box. Layers and triggers are ignored, and
            // there is no maximum distance, unlike Unity's overloads that take these.
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                Transform t = collider.transform;
                Quaternion inverse = Quaternion.Inverse(t.rotation);
                Vector3 origin = inverse * (ray.origin - t.position);
                Vector3 direction = inverse * ray.direction;
                Vector3 half = Vector3.Scale(t.lossyScale, collider.size) * 0.5f;
                float enter = float.MinValue, exit = float.MaxValue;
                Vector3 normal = Vector3.zero;
                bool missed = false;
                for (int i = 0; i < 3 && !missed; i++)
                {
                    float extent = Math.Abs(half[i]);
                    if (Math.Abs(direction[i]) < 1e-9f)
                    {
                        missed = Math.Abs(origin[i]) > extent;
                        continue;
                    }
                    float t1 = (-extent - origin[i]) / direction[i];
                    float t2 = (extent - origin[i]) / direction[i];
                    if (Math.Min(t1, t2) > enter)
                    {
                        enter = Math.Min(t1, t2);
                        float side = direction[i] > 0f ? -1f : 1f;
                        normal = new Vector3(i == 0 ? side : 0f, i == 1 ? side : 0f, i == 2 ? side : 0f);
                    }
                    exit = Math.Min(exit, Math.Max(t1, t2));
                }
                if (missed || enter > exit || enter < 0f || enter >= best)
                {
                    continue;
                }
                best = enter;
                hit.point = ray.GetPoint(enter);
                hit.normal = t.rotation * normal;
                hit.distance = enter;
                hit.collider = collider;
                hit.rigidbody = collider.attachedRigidbody;
            }
            return hit.collider;
        }
    }
}
