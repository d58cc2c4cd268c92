// Stand-in for the Unity engine: Rigidbody, here only its rotation: torque integrated each fixed step.
using System;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        Vector3 torque;

        public Vector3 angularVelocity { get; set; }
        const float angularDrag = 0.05f;
        const float maxAngularVelocity = 7f;

        /// <summary>A continuous torque for this fixed step (unit inertia).</summary>
        public void AddTorque(Vector3 torque) { this.torque += torque; }

        internal void Step(float dt)
        {
            Vector3 w = (angularVelocity + torque * dt) * Math.Max(0f, 1f - dt * angularDrag);
            torque = Vector3.zero;
            angularVelocity = w = Vector3.ClampMagnitude(w, maxAngularVelocity);
            if (w.sqrMagnitude > 0f)
                transform.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * transform.rotation;
        }
    }
}
