// Stands in for the engine's UnityEngine.Transform: the local position, rotation and scale of a GameObject and its
// place in the hierarchy; the world values compose the local ones through the parents.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Position, rotation and scale of a GameObject, and its place in the hierarchy.
    /// </summary>
    public class Transform : Component
    {
        private readonly List<Transform> children = new List<Transform>();

        private Transform parentTransform;

        internal Transform()
        {
        }

        /// <summary>
        /// The parent; setting it keeps the world position, rotation and scale, and sends OnEnable/OnDisable when
        /// the GameObject becomes active or inactive in the hierarchy.
        /// </summary>
        public Transform parent
        {
            get
            {
                return this.parentTransform;
            }

            set
            {
                if ((object)value == this.parentTransform)
                {
                    return;
                }

                Vector3 worldPosition = this.position;
                Quaternion worldRotation = this.rotation;
                Vector3 worldScale = this.lossyScale;
                bool wasActive = this.gameObject.activeInHierarchy;
                this.Detach();
                if (value != null)
                {
                    this.Attach(value);
                }

                this.position = worldPosition;
                this.rotation = worldRotation;
                Vector3 parentScale = value != null ? value.lossyScale : Vector3.one;
                this.localScale = new Vector3(worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z);
                if (wasActive != this.gameObject.activeInHierarchy)
                {
                    this.gameObject.OnActiveInHierarchyChanged(!wasActive);
                }
            }
        }

        public int childCount
        {
            get { return this.children.Count; }
        }

        public Vector3 localPosition { get; set; } = Vector3.zero;

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 localEulerAngles
        {
            get { return this.localRotation.eulerAngles; }
            set { this.localRotation = Quaternion.Euler(value); }
        }

        public Vector3 position
        {
            get
            {
                return this.parentTransform != null ? this.parentTransform.localToWorldMatrix.MultiplyPoint(this.localPosition) : this.localPosition;
            }

            set
            {
                this.localPosition = this.parentTransform != null ? this.parentTransform.InverseTransformPoint(value) : value;
            }
        }

        public Quaternion rotation
        {
            get
            {
                return this.parentTransform != null ? this.parentTransform.rotation * this.localRotation : this.localRotation;
            }

            set
            {
                this.localRotation = this.parentTransform != null ? Quaternion.Inverse(this.parentTransform.rotation) * value : value;
            }
        }

        public Vector3 eulerAngles
        {
            get { return this.rotation.eulerAngles; }
            set { this.rotation = Quaternion.Euler(value); }
        }

        /// <summary>
        /// The world scale, each axis multiplied by the parents' (exact while no parent is rotated and skewed).
        /// </summary>
        public Vector3 lossyScale
        {
            get
            {
                Vector3 scale = this.localScale;
                for (Transform ancestor = this.parentTransform; ancestor != null; ancestor = ancestor.parentTransform)
                {
                    scale = new Vector3(scale.x * ancestor.localScale.x, scale.y * ancestor.localScale.y, scale.z * ancestor.localScale.z);
                }

                return scale;
            }
        }

        /// <summary>
        /// The blue axis in world space; setting it turns the transform to look that way.
        /// </summary>
        public Vector3 forward
        {
            get { return this.rotation * Vector3.forward; }
            set { this.rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 right
        {
            get { return this.rotation * new Vector3(1f, 0f, 0f); }
        }

        public Vector3 up
        {
            get { return this.rotation * Vector3.up; }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(this.localPosition, this.localRotation, this.localScale);
                return this.parentTransform != null ? this.parentTransform.localToWorldMatrix * local : local;
            }
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get { return this.localToWorldMatrix.inverse; }
        }

        public Transform GetChild(int index)
        {
            return this.children[index];
        }

        /// <summary>
        /// Turns the transform by the angle in degrees about the axis, in its own space.
        /// </summary>
        public void Rotate(Vector3 axis, float angle)
        {
            this.localRotation = this.localRotation * Quaternion.AngleAxis(angle, axis);
        }

        /// <summary>
        /// Turns the transform by the angle in degrees about the world axis through the point, moving its position.
        /// </summary>
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion turn = Quaternion.AngleAxis(angle, axis);
            this.position = point + turn * (this.position - point);
            this.rotation = turn * this.rotation;
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            return this.worldToLocalMatrix.MultiplyPoint(position);
        }

        /// <summary>
        /// A world direction in local space; the scale does not change it.
        /// </summary>
        public Vector3 InverseTransformDirection(Vector3 direction)
        {
            return Quaternion.Inverse(this.rotation) * direction;
        }

        internal void Attach(Transform parent)
        {
            this.parentTransform = parent;
            parent.children.Add(this);
        }

        internal void Detach()
        {
            if (this.parentTransform != null)
            {
                this.parentTransform.children.Remove(this);
                this.parentTransform = null;
            }
        }
    }
}
