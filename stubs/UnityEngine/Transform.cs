// Stand-in of UnityEngine.Transform: a plain tree in which a position is the parent's position plus
// the local position scaled by the parent's scale (so a flipped parent mirrors its children); local
// rotation and scale are kept as set.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        [System.NonSerialized] private Transform parentTransform;
        [System.NonSerialized] internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 position
        {
            get
            {
                if (parentTransform == null)
                    return localPosition;

                return parentTransform.position + Vector3.Scale(localPosition, parentTransform.lossyScale);
            }
            set
            {
                if (parentTransform == null)
                {
                    localPosition = value;
                    return;
                }

                Vector3 scale = parentTransform.lossyScale;
                Vector3 offset = value - parentTransform.position;
                localPosition = new Vector3(Divide(offset.x, scale.x), Divide(offset.y, scale.y), Divide(offset.z, scale.z));
            }
        }

        public Quaternion rotation
        {
            // World rotation here is just the local one, and position ignores parent rotation.
            // Unity composes parent rotations into both.
            get { return localRotation; }
            set { localRotation = value; }
        }

        public Vector3 lossyScale
        {
            get
            {
                return parentTransform == null ? localScale : Vector3.Scale(localScale, parentTransform.lossyScale);
            }
        }

        private static float Divide(float value, float scale)
        {
            return scale == 0f ? 0f : value / scale;
        }

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value); }
        }

        public Transform root
        {
            get
            {
                Transform current = this;

                while (current.parentTransform != null)
                    current = current.parentTransform;

                return current;
            }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public Transform Find(string childName)
        {
            // Only a direct child's exact name matches. Unity's Find also takes a path such as
            // "a/b" through nested children.
            return children.Find(child => child.name == childName);
        }

        public void SetParent(Transform newParent)
        {
            SetParent(newParent, true);
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            GameObject owner = gameObject;
            bool wasLive = owner.IsLive;
            Vector3 worldPosition = position;

            SetParentRaw(newParent);

            // Only the world position is kept. Unity, when worldPositionStays is true, also
            // adjusts local rotation and scale to keep them in world space.
            if (worldPositionStays)
                position = worldPosition;

            if (newParent != null && newParent.gameObject.isAsset && !owner.isAsset)
            {
                Engine.MakeAsset(owner);
                return;
            }

            Engine.LiveStateChanged(owner, wasLive);
        }

        internal void SetParentRaw(Transform newParent)
        {
            if (parentTransform != null)
                parentTransform.children.Remove(this);

            parentTransform = newParent;

            if (newParent != null)
                newParent.children.Add(this);
        }

        /// <summary>
        /// True for this transform itself and for every transform below the given one.
        /// </summary>
        public bool IsChildOf(Transform parentToCheck)
        {
            for (Transform current = this; current != null; current = current.parentTransform)
            {
                if (ReferenceEquals(current, parentToCheck))
                    return true;
            }

            return false;
        }

        public int GetSiblingIndex()
        {
            return parentTransform == null ? Engine.RootIndex(gameObject) : parentTransform.children.IndexOf(this);
        }

        public void SetAsLastSibling()
        {
            if (parentTransform == null)
                return;

            parentTransform.children.Remove(this);
            parentTransform.children.Add(this);
        }
    }
}
