// Stand-in for the Unity engine: Rigidbody (state, forces, integration by Physics.Simulate), written from the game's calls.
using System;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        Vector3 _velocity, _angularVelocity;
        float _mass = 1f, _drag, _angularDrag = 0.05f, _maxAngularVelocity = 7f;
        bool _isKinematic, _useGravity = true, _detectCollisions = true;
        Vector3 _inertiaTensor;
        bool _inertiaSet;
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
        public float maxAngularVelocity { get { return _maxAngularVelocity; } set { _maxAngularVelocity = Mathf.Max(0f, value); } }
        public bool isKinematic { get { return _isKinematic; } set { _isKinematic = value; } }
        public bool useGravity { get { return _useGravity; } set { _useGravity = value; } }
        public bool detectCollisions { get { return _detectCollisions; } set { _detectCollisions = value; } }

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
        public void MovePosition(Vector3 position) { transform.position = position; }
        public void MoveRotation(Quaternion rot) { transform.rotation = rot; }

        // Principal moments: set, or those of a solid box filling the bounds of the body's colliders (body axes).
        public Vector3 inertiaTensor
        {
            get
            {
                if (_inertiaSet) return _inertiaTensor;
                Vector3 size = Vector3.one;
                Collider[] cols = GetComponentsInChildren<Collider>();
                if (cols.Length > 0)
                {
                    Quaternion inv = Quaternion.Inverse(transform.rotation);
                    Bounds lb = new Bounds();
                    bool first = true;
                    foreach (Collider c in cols)
                    {
                        if (c.isTrigger) continue;
                        Bounds w = c.bounds;
                        Vector3 center = inv * (w.center - transform.position);
                        Bounds l = new Bounds(center, PhysMath.Abs(inv * w.size));
                        if (first) { lb = l; first = false; } else lb.Encapsulate(l);
                    }
                    if (!first) size = Vector3.Max(lb.size, Vector3.one * 0.01f);
                }
                return new Vector3(size.y * size.y + size.z * size.z, size.x * size.x + size.z * size.z, size.x * size.x + size.y * size.y) * (_mass / 12f);
            }
            set { _inertiaTensor = value; _inertiaSet = true; }
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: _accel += force / _mass; break;
                case ForceMode.Acceleration: _accel += force; break;
                case ForceMode.Impulse: _dv += force / _mass; break;
                case ForceMode.VelocityChange: _dv += force; break;
            }
        }
        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) { AddForce(transform.TransformDirection(force), mode); }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            Vector3 a = torque;
            if (mode == ForceMode.Force || mode == ForceMode.Impulse)
            {
                Quaternion r = transform.rotation;
                Vector3 local = Quaternion.Inverse(r) * torque, I = inertiaTensor;
                a = r * new Vector3(I.x > 0f ? local.x / I.x : 0f, I.y > 0f ? local.y / I.y : 0f, I.z > 0f ? local.z / I.z : 0f);
            }
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration) _angAccel += a; else _dw += a;
        }
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { AddTorque(transform.TransformDirection(torque), mode); }

        public Vector3 GetPointVelocity(Vector3 worldPoint)
        {
            return _velocity + Vector3.Cross(_angularVelocity, worldPoint - transform.position);
        }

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
