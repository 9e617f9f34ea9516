// Stand-in for the Unity engine: Canvas, CanvasGroup, CanvasScaler, GraphicRaycaster and RectTransformUtility
// (plain maths: a screen-space-overlay canvas maps screen points 1:1 to world points).
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public bool isRootCanvas { get { for (var t = transform.parent; t != null; t = t.parent) if (t.Peek<Canvas>() != null) return false; return true; } }
        public Canvas rootCanvas { get { Canvas r = this; for (var t = transform.parent; t != null; t = t.parent) { var c = t.Peek<Canvas>(); if (c != null) r = c; } return r; } }
        public float scaleFactor { get; set; } = 1f;
        public bool overrideSorting { get; set; }
        private int m_SortingOrder;
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
        public Camera worldCamera { get; set; }
    }

    public sealed class CanvasGroup : Behaviour, UI.ICanvasRaycastFilter
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;
        [SerializeField] private bool m_IgnoreParentGroups;
        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool interactable { get => m_Interactable; set { if (m_Interactable == value) return; m_Interactable = value; UI.Selectable.NotifyCanvasGroupChanged(this); } }
        public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }
        public bool ignoreParentGroups { get => m_IgnoreParentGroups; set => m_IgnoreParentGroups = value; }
        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) => blocksRaycasts;
    }


    public static class RectTransformUtility
    {
        private static Vector3 ScreenToWorld(Camera cam, Vector2 screenPoint, float z) => cam == null ? new Vector3(screenPoint.x, screenPoint.y, z) : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, cam.nearClipPlane));
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            if (rect == null) return false;
            // With no camera, this takes the point at the rect's z and ignores the rect's
            // rotation. Unity casts the no-camera ray (from z -100 along +z) onto the rect's
            // plane, so a tilted rect gives a different point there.
            if (cam == null) { worldPoint = new Vector3(screenPoint.x, screenPoint.y, rect.position.z); return true; }
            var ray = cam.ScreenPointToRay(screenPoint);
            var plane = new Plane(rect.rotation * Vector3.back, rect.position);
            if (!plane.Raycast(ray, out float d)) return false;
            worldPoint = ray.GetPoint(d);
            return true;
        }
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out var w)) return false;
            localPoint = rect.InverseTransformPoint(w);
            return true;
        }
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
        public static Ray ScreenPointToRay(Camera cam, Vector2 screenPos) => cam != null ? cam.ScreenPointToRay(screenPos) : new Ray(new Vector3(screenPos.x, screenPos.y, -100f), Vector3.forward);
        public static void FlipLayoutOnAxis(RectTransform rect, int axis, bool keepPositioning, bool recursive)
        {
            if (rect == null) return;
            if (recursive) for (int i = 0; i < rect.childCount; i++) if (rect.GetChild(i) is RectTransform c) FlipLayoutOnAxis(c, axis, false, true);
            var pivot = rect.pivot; pivot[axis] = 1f - pivot[axis]; rect.pivot = pivot;
            if (keepPositioning) return;
            var ap = rect.anchoredPosition; ap[axis] = -ap[axis]; rect.anchoredPosition = ap;
            var amin = rect.anchorMin; var amax = rect.anchorMax; float t = amin[axis]; amin[axis] = 1f - amax[axis]; amax[axis] = 1f - t;
            rect.anchorMin = amin; rect.anchorMax = amax;
        }
        public static void FlipLayoutAxes(RectTransform rect, bool keepPositioning, bool recursive)
        {
            if (rect == null) return;
            if (recursive) for (int i = 0; i < rect.childCount; i++) if (rect.GetChild(i) is RectTransform c) FlipLayoutAxes(c, false, true);
            Vector2 Sw(Vector2 v) => new Vector2(v.y, v.x);
            rect.pivot = Sw(rect.pivot); rect.sizeDelta = Sw(rect.sizeDelta);
            if (keepPositioning) return;
            rect.anchoredPosition = Sw(rect.anchoredPosition); rect.anchorMin = Sw(rect.anchorMin); rect.anchorMax = Sw(rect.anchorMax);
        }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    [ExecuteAlways]
    [DisallowMultipleComponent]
    public class CanvasScaler : UIBehaviour
    {
        [SerializeField] protected float m_ScaleFactor = 1f;
        protected CanvasScaler() { }
        /// <summary>
        /// Only stored in this stub. In its default constant-pixel-size mode, Unity's scaler also
        /// pushes this value to the Canvas's scaleFactor each update, so Canvas.scaleFactor here
        /// stays at whatever it was set to.
        /// </summary>
        public float scaleFactor { get => m_ScaleFactor; set => m_ScaleFactor = Mathf.Max(0.01f, value); }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        protected GraphicRaycaster() { }
        public override int sortOrderPriority => Peek<Canvas>() is Canvas c && c.renderMode == RenderMode.ScreenSpaceOverlay ? c.sortingOrder : base.sortOrderPriority;
        /// <summary>
        /// A world-space canvas with no worldCamera gives null here. Unity falls back to
        /// Camera.main.
        /// </summary>
        public override Camera eventCamera { get { var c = Peek<Canvas>(); return c == null || c.renderMode == RenderMode.ScreenSpaceOverlay ? null : c.worldCamera; } }
        /// <summary>No rendering here, so nothing is hit.</summary>
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) { }
    }
}
