// Stand-in for the Unity engine: Rigidbody (state, forces, integration by Physics.Simulate), written from the game's calls.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Buffers added forces and velocity changes until Integrate, which applies them with gravity
    /// and linear drag, clamps spin, then moves and turns the Transform directly; Physics
    /// registration follows the component being added and destroyed.
    /// </summary>
    public class Rigidbody : Component
    {
        Vector3 _velocity, _angularVelocity;
        float _mass = 1f, _drag, _angularDrag = 0.05f, _maxAngularVelocity = 7f;
        bool _isKinematic, _useGravity = true, _detectCollisions = true;
        // Accumulated until the next step: velocity changes (already divided by mass) and forces (per second).
        Vector3 _dv, _accel, _dw, _angAccel;
        internal Vector3 _lastDisplacement;

        protected internal override void OnComponentAdded() { Physics.Register(this); }
        protected internal override void OnComponentDestroyed() { Physics.Unregister(this); }

        public Vector3 velocity { get { return _velocity; } set { _velocity = value; } }
        public Vector3 angularVelocity { get { return _angularVelocity; } set { _angularVelocity = Vector3.ClampMagnitude(value, _maxAngularVelocity); } }
        public float mass { get { return _mass; } set { _mass = Mathf.Max(1e-7f, value); } }
        public float drag { get { return _drag; } set { _drag = Mathf.Max(0f, value); } }
        public float angularDrag { get { return _angularDrag; } set { _angularDrag = Mathf.Max(0f, value); } }
        public bool isKinematic { get { return _isKinematic; } set { _isKinematic = value; } }
        public bool useGravity { get { return _useGravity; } set { _useGravity = value; } }
        public bool detectCollisions { get { return _detectCollisions; } set { _detectCollisions = value; } }

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

        internal void Integrate(float dt)
        {
            Vector3 dv = _dv + _accel * dt, dw = _dw + _angAccel * dt;
            _dv = _accel = _dw = _angAccel = Vector3.zero;
            _lastDisplacement = Vector3.zero;
            if (_isKinematic) return;
            _velocity += dv;
            if (_useGravity) _velocity += Physics.gravity * dt;
            _velocity *= Mathf.Clamp01(1f - _drag * dt);
            _angularVelocity += dw;
            _angularVelocity *= Mathf.Clamp01(1f - _angularDrag * dt);
            _angularVelocity = Vector3.ClampMagnitude(_angularVelocity, _maxAngularVelocity);

            Transform t = transform;
            _lastDisplacement = _velocity * dt;
            if (_lastDisplacement.sqrMagnitude > 0f) t.position += _lastDisplacement;
            float w = _angularVelocity.magnitude;
            if (w > 0f) t.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, _angularVelocity / w) * t.rotation;
        }
    }
}
