// Stand-in for the engine (Unity): the transform hierarchy and the rectangles of the UI.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal readonly List<Transform> m_Children = new List<Transform>();
        private Transform m_Parent;
        private Vector3 m_LocalPosition = Vector3.zero;
        private Quaternion m_LocalRotation = Quaternion.identity;
        private Vector3 m_LocalScale = Vector3.one;

        public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
        public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
        public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { m_LocalRotation = Quaternion.Euler(value); } }

        public Vector3 position
        {
            get { return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
            set { m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        /// <summary>
        /// Scales are multiplied axis by axis, ignoring the parent's rotation, unlike Unity, which
        /// derives the lossy scale from the whole world matrix, so the two differ under a rotated
        /// parent with uneven scale.
        /// </summary>
        public Vector3 lossyScale { get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); } }

        public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
        public Transform root { get { return m_Parent == null ? this : m_Parent.root; } }

        /// <summary>
        /// With WorldPositionStays the object keeps its place, turn and size in the world; else its
        /// local values are kept under the new parent.
        /// </summary>
        public void SetParent(Transform Parent, bool WorldPositionStays)
        {
            Vector3 Position = position;
            Quaternion Rotation = rotation;
            Vector3 Scale = lossyScale;
            if (m_Parent != null) m_Parent.m_Children.Remove(this);
            m_Parent = Parent;
            if (m_Parent != null) m_Parent.m_Children.Add(this);
            if (WorldPositionStays)
            {
                position = Position;
                rotation = Rotation;
                Vector3 ParentScale = m_Parent == null ? Vector3.one : m_Parent.lossyScale;
                m_LocalScale = new Vector3(Divide(Scale.x, ParentScale.x), Divide(Scale.y, ParentScale.y), Divide(Scale.z, ParentScale.z));
            }
            EngineHost.Refresh(gameObject);
        }
        public void SetParent(Transform Parent) { SetParent(Parent, true); }

        public Vector3 TransformPoint(Vector3 Point)
        {
            Vector3 Local = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, Point);
            return m_Parent == null ? Local : m_Parent.TransformPoint(Local);
        }

        public Vector3 InverseTransformPoint(Vector3 Point)
        {
            Vector3 Local = (m_Parent == null ? Point : m_Parent.InverseTransformPoint(Point)) - m_LocalPosition;
            Local = Quaternion.Inverse(m_LocalRotation) * Local;
            return new Vector3(Divide(Local.x, m_LocalScale.x), Divide(Local.y, m_LocalScale.y), Divide(Local.z, m_LocalScale.z));
        }

        private static float Divide(float Value, float Scale) { return Scale != 0f ? Value / Scale : 0f; }

        internal virtual void CopyLocal(Transform Source)
        {
            m_LocalPosition = Source.m_LocalPosition;
            m_LocalRotation = Source.m_LocalRotation;
            m_LocalScale = Source.m_LocalScale;
        }
    }

    /// <summary>
    /// Its size is sizeDelta plus the anchored share of the parent rectangle; its place is the
    /// transform's, which the engine's layout would otherwise drive.
    /// </summary>
    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        public Rect rect
        {
            get
            {
                RectTransform ParentRect = parent as RectTransform;
                Vector2 ParentSize = ParentRect != null ? ParentRect.rect.size : Vector2.zero;
                Vector2 Size = new Vector2(sizeDelta.x + (anchorMax.x - anchorMin.x) * ParentSize.x, sizeDelta.y + (anchorMax.y - anchorMin.y) * ParentSize.y);
                return new Rect(-pivot.x * Size.x, -pivot.y * Size.y, Size.x, Size.y);
            }
        }

        /// <summary>
        /// Bottom left, top left, top right, bottom right.
        /// </summary>
        public void GetWorldCorners(Vector3[] Corners)
        {
            Rect Area = rect;
            Corners[0] = TransformPoint(new Vector3(Area.xMin, Area.yMin, 0f));
            Corners[1] = TransformPoint(new Vector3(Area.xMin, Area.yMax, 0f));
            Corners[2] = TransformPoint(new Vector3(Area.xMax, Area.yMax, 0f));
            Corners[3] = TransformPoint(new Vector3(Area.xMax, Area.yMin, 0f));
        }

        /// <summary>
        /// Places and rectangles are computed when read, so nothing waits for an update.
        /// </summary>
        public void ForceUpdateRectTransforms() { }

        internal override void CopyLocal(Transform Source)
        {
            base.CopyLocal(Source);
            RectTransform SourceRect = Source as RectTransform;
            if (SourceRect == null) return;
            anchorMin = SourceRect.anchorMin;
            anchorMax = SourceRect.anchorMax;
            pivot = SourceRect.pivot;
            sizeDelta = SourceRect.sizeDelta;
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// An overlay canvas (no camera) takes screen pixels as world units; with a camera the
        /// point is the camera's ray through the screen point, met on the rectangle's plane.
        /// </summary>
        public static bool ScreenPointToWorldPointInRectangle(RectTransform Rect, Vector2 ScreenPoint, Camera Camera, out Vector3 WorldPoint)
        {
            Ray ScreenRay = Camera == null ? new Ray(new Vector3(ScreenPoint.x, ScreenPoint.y, 0f), Vector3.forward) : Camera.ScreenPointToRay(ScreenPoint);
            Vector3 Normal = Rect.rotation * Vector3.back;
            float Denominator = Vector3.Dot(ScreenRay.direction, Normal);
            if (Mathf.Abs(Denominator) < 1e-6f)
            {
                WorldPoint = Vector3.zero;
                return false;
            }
            // A negative distance, with the plane behind the ray's origin, still gives a point and
            // true here, unlike Unity, which returns false when the ray does not reach the plane
            // ahead of it.
            float Distance = Vector3.Dot(Rect.position - ScreenRay.origin, Normal) / Denominator;
            WorldPoint = ScreenRay.GetPoint(Distance);
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform Rect, Vector2 ScreenPoint, Camera Camera, out Vector2 LocalPoint)
        {
            Vector3 WorldPoint;
            if (!ScreenPointToWorldPointInRectangle(Rect, ScreenPoint, Camera, out WorldPoint))
            {
                LocalPoint = Vector2.zero;
                return false;
            }
            LocalPoint = Rect.InverseTransformPoint(WorldPoint);
            return true;
        }
    }
}
