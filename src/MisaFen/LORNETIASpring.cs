/*
 * Simulates a one-dimensional damped spring pulled toward zero and steps it each physics tick with
 * semi-implicit Euler. AddForce changes velocity directly, with no mass or time scaling.
 */
using UnityEngine;

namespace MisaFen
{
    public class LORNETIASpring : LORNETIAMotion1D
    {
        protected float pos = 0.0f;
        protected float vel = 0.0f;
        public float springConstant = 55.0f;
        public float springDampening = 0.87f;

        public void AddForce(float f)
        {
            vel += f;
        }

        public override void Reset()
        {
            pos = 0.0f;
            vel = 0.0f;
        }

        void FixedUpdate()
        {
            FixedUpdate(-1.0f);
        }

        // Update the positions using Hooke's law and Newton's motion equations
        public void FixedUpdate(float deltaTime)
        {
            // A negative argument means "use the frame step"; Unity returns the fixed step for
            // Time.deltaTime inside FixedUpdate.
            if (deltaTime < 0.0f)
            {
                deltaTime = Time.deltaTime;
            }

            float springForce = -pos * springConstant;
            float dampingForce = -vel * springDampening;

            // Velocity is updated before position. For example, pos 1, vel 0 and dt 0.02 give vel
            // -1.1 and pos 0.978.
            vel += (springForce + dampingForce) * deltaTime;
            pos += vel * deltaTime;
        }

        public override float GetPosition()
        {
            return pos;
        }

        public void SetPosition(float p)
        {
            pos = p;
        }
    }
}
