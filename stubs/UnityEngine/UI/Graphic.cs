// Stand-in for the Unity engine: UnityEngine.UI graphics (Graphic, MaskableGraphic, Image, RawImage, Text,
// CanvasRenderer, VertexHelper, UIVertex, mesh effects, masks) as plain data: values set read back; no mesh
// is built or drawn unless code asks (OnPopulateMesh and mesh modifiers run when a test or code calls
// Graphic.Rebuild). Preferred sizes come from the sprite or a rough text measure.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    public sealed class CanvasRenderer : Component
    {
        private Color m_Color = Color.white;
        private float m_Alpha = 1f;
        private Material m_Material;
        private Texture m_Texture;
        public void SetColor(Color color) { m_Color = color; }
        public Color GetColor() => m_Color;
        public void SetAlpha(float alpha) { m_Alpha = alpha; m_Color.a = alpha; }
        /// <summary>
        /// Only one material is kept and the index is ignored, unlike Unity, which stores a
        /// material in each slot of the renderer's material list.
        /// </summary>
        public void SetMaterial(Material material, int index) { m_Material = material; }
        public void SetTexture(Texture texture) { m_Texture = texture; }
        /// <summary>
        /// The body is empty here, so nothing is reset; in Unity, Clear removes the renderer's mesh
        /// and its materials.
        /// </summary>
        public void Clear() { }
    }
}

namespace UnityEngine.UI
{
    public enum CanvasUpdate { Prelayout = 0, Layout = 1, PostLayout = 2, PreRender = 3, LatePreRender = 4, MaxUpdateValue = 5 }
    public interface ICanvasElement
    {
        void Rebuild(CanvasUpdate executing);
        Transform transform { get; }
        void LayoutComplete();
        void GraphicUpdateComplete();
    }
    public interface IClippable { GameObject gameObject { get; } RectTransform rectTransform { get; } }
    public interface IMaskable { }
    public interface IMaterialModifier { Material GetModifiedMaterial(Material baseMaterial); }
    public interface IMeshModifier { [Obsolete] void ModifyMesh(Mesh mesh); void ModifyMesh(VertexHelper verts); }

    public class CanvasUpdateRegistry
    {
        private static readonly CanvasUpdateRegistry s_Instance = new CanvasUpdateRegistry();
        public static CanvasUpdateRegistry instance => s_Instance;
    }

    public class VertexHelper : IDisposable
    {
        private readonly List<UIVertex> m_Verts = new List<UIVertex>();
        private readonly List<int> m_Indices = new List<int>();
        public VertexHelper() { }
        /// <summary>
        /// The mesh argument is ignored and the helper starts empty, unlike Unity, which copies the
        /// mesh's vertices, colours, UVs and indices into the helper.
        /// </summary>
        public VertexHelper(Mesh m) { }
        public int currentVertCount => m_Verts.Count;
        public void Clear() { m_Verts.Clear(); m_Indices.Clear(); }
        public void Dispose() { Clear(); }
        public void PopulateUIVertex(ref UIVertex vertex, int i) { vertex = m_Verts[i]; }
        public void SetUIVertex(UIVertex vertex, int i) { m_Verts[i] = vertex; }
        public void AddVert(Vector3 position, Color32 color, Vector4 uv0, Vector4 uv1, Vector3 normal, Vector4 tangent) => m_Verts.Add(new UIVertex { position = position, color = color, uv0 = uv0, uv1 = uv1, normal = normal, tangent = tangent });
        public void AddVert(Vector3 position, Color32 color, Vector4 uv0) => AddVert(position, color, uv0, Vector4.zero, Vector3.back, new Vector4(1f, 0f, 0f, -1f));
        public void AddTriangle(int idx0, int idx1, int idx2) { m_Indices.Add(idx0); m_Indices.Add(idx1); m_Indices.Add(idx2); }
        public void AddUIVertexTriangleStream(List<UIVertex> verts) { if (verts == null) return; int start = m_Verts.Count; m_Verts.AddRange(verts); for (int i = 0; i < verts.Count; i++) m_Indices.Add(start + i); }
        public void GetUIVertexStream(List<UIVertex> stream) { stream.Clear(); foreach (int i in m_Indices) stream.Add(m_Verts[i]); }
    }

    [ExecuteAlways]
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour, ICanvasElement
    {
        protected static Material s_DefaultUI;
        protected static Texture2D s_WhiteTexture;
        public static Material defaultGraphicMaterial => s_DefaultUI ??= new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };
        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;
        private CanvasRenderer m_CanvasRenderer;
        private RectTransform m_RectTransform;
        private Canvas m_Canvas;
        [NonSerialized] protected bool useLegacyMeshGeneration = true;
        [NonSerialized] private static readonly VertexHelper s_VertexHelper = new VertexHelper();
        protected Graphic() { }

        public virtual Color color { get => m_Color; set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        /// <summary>
        /// Always 0 here, unlike Unity, which reports the renderer's absolute draw depth, or -1
        /// when the graphic is not drawn.
        /// </summary>
        public int depth => 0;
        public RectTransform rectTransform => m_RectTransform ??= Peek<RectTransform>() ?? transform as RectTransform;
        public Canvas canvas { get { if (m_Canvas == null) m_Canvas = GetComponentInParent<Canvas>(); return m_Canvas; } }
        public CanvasRenderer canvasRenderer { get { if (m_CanvasRenderer == null) m_CanvasRenderer = Peek<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>(); return m_CanvasRenderer; } }
        public virtual Material defaultMaterial => defaultGraphicMaterial;
        public virtual Material material { get => m_Material != null ? m_Material : defaultMaterial; set { if (m_Material == value) return; m_Material = value; SetMaterialDirty(); } }
        public virtual Material materialForRendering
        {
            get
            {
                var current = material;
                foreach (var c in GetComponents<Component>()) if (c is IMaterialModifier mm && (!(c is Behaviour b) || b.isActiveAndEnabled || ReferenceEquals(c, this))) current = mm.GetModifiedMaterial(current);
                return current;
            }
        }
        public virtual Texture mainTexture => s_WhiteTexture ??= Texture2D.whiteTexture;

        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        public virtual void SetLayoutDirty() { if (IsActive()) LayoutRebuilder.MarkLayoutForRebuild(rectTransform); }
        /// <summary>
        /// Both methods are empty in this stub, so a change to color, sprite, text or material
        /// never schedules a rebuild. Unity registers the graphic with CanvasUpdateRegistry and
        /// fires the dirty callbacks. Here geometry and materials change only when Rebuild is
        /// called.
        /// </summary>
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }

        protected override void OnEnable() { base.OnEnable(); SetAllDirty(); }
        protected override void OnDisable() { base.OnDisable(); }
        protected override void OnRectTransformDimensionsChange() { }
        protected override void OnBeforeTransformParentChanged() { }
        protected override void OnTransformParentChanged() { m_Canvas = null; }
        protected override void OnDidApplyAnimationProperties() { SetAllDirty(); }
        protected override void OnCanvasHierarchyChanged() { m_Canvas = null; }

        public virtual void Rebuild(CanvasUpdate update)
        {
            // This rebuilds on every PreRender call. Unity returns early when the renderer is
            // culled, and it redoes geometry or material only when that part is dirty.
            if (update != CanvasUpdate.PreRender) return;
            UpdateGeometry(); UpdateMaterial();
        }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        protected virtual void UpdateMaterial() { canvasRenderer.SetMaterial(materialForRendering, 0); canvasRenderer.SetTexture(mainTexture); }
        /// <summary>
        /// The result stays in the shared static s_VertexHelper and never reaches canvasRenderer,
        /// unlike Unity, which fills a mesh and hands it to the renderer. Callers must read the
        /// vertices from that helper before the next graphic rebuilds.
        /// </summary>
        protected virtual void UpdateGeometry()
        {
            var vh = s_VertexHelper;
            if (rectTransform != null && rectTransform.rect.width >= 0 && rectTransform.rect.height >= 0) OnPopulateMesh(vh); else vh.Clear();
            foreach (var c in GetComponents<Component>()) if (c is IMeshModifier mm && (!(c is Behaviour b) || b.isActiveAndEnabled)) mm.ModifyMesh(vh);
        }
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = GetPixelAdjustedRect();
            var v = new Vector4(r.x, r.y, r.x + r.width, r.y + r.height);
            Color32 c = color;
            vh.Clear();
            vh.AddVert(new Vector3(v.x, v.y), c, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(v.x, v.w), c, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(v.z, v.w), c, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(v.z, v.y), c, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2); vh.AddTriangle(2, 3, 0);
        }
        [Obsolete] protected virtual void OnPopulateMesh(Mesh m) { }
        /// <summary>
        /// The screen point and camera are ignored here. Unity also checks the ICanvasRaycastFilter
        /// components and CanvasGroup settings on the way up the hierarchy.
        /// </summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera) => isActiveAndEnabled && raycastTarget;
        public virtual bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera) => true;
        /// <summary>
        /// The rect is returned unchanged. Unity snaps it to whole pixels when the canvas is pixel
        /// perfect.
        /// </summary>
        public Rect GetPixelAdjustedRect() => rectTransform != null ? rectTransform.rect : Rect.zero;
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) => CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        /// <summary>
        /// The colour is set at once, and duration and ignoreTimeScale have no effect, unlike
        /// Unity, which tweens the renderer colour over the duration. CrossFadeAlpha below is
        /// instant in the same way.
        /// </summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            var cur = canvasRenderer.GetColor();
            var c = useRGB ? targetColor : new Color(cur.r, cur.g, cur.b, targetColor.a);
            if (!useAlpha) c.a = cur.a;
            canvasRenderer.SetColor(c);
        }
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { canvasRenderer.SetAlpha(alpha); }
        public virtual void SetNativeSize() { }
    }

    public abstract class MaskableGraphic : Graphic, IClippable, IMaskable, IMaterialModifier
    {
        [Serializable] public class CullStateChangedEvent : UnityEvent<bool> { }
        [NonSerialized] protected bool m_ShouldRecalculateStencil = true;
        [NonSerialized] protected Material m_MaskMaterial;
        [NonSerialized] protected int m_StencilValue;
        [SerializeField] private bool m_Maskable = true;
        [SerializeField] private CullStateChangedEvent m_OnCullStateChanged = new CullStateChangedEvent();
        public bool maskable { get => m_Maskable; set { if (value == m_Maskable) return; m_Maskable = value; m_ShouldRecalculateStencil = true; SetMaterialDirty(); } }
        public bool isMaskingGraphic { get; set; }
        public virtual Material GetModifiedMaterial(Material baseMaterial)
        {
            var toUse = baseMaterial;
            if (m_ShouldRecalculateStencil)
            {
                var rootCanvas = MaskUtilities.FindRootSortOverrideCanvas(transform);
                m_StencilValue = maskable ? MaskUtilities.GetStencilDepth(transform, rootCanvas) : 0;
                m_ShouldRecalculateStencil = false;
            }
            if (m_StencilValue > 0 && !isMaskingGraphic)
            {
                var maskMat = StencilMaterial.Add(toUse, (1 << m_StencilValue) - 1, StencilOp.Keep, CompareFunction.Equal, ColorWriteMask.All, (1 << m_StencilValue) - 1, 0);
                StencilMaterial.Remove(m_MaskMaterial);
                m_MaskMaterial = maskMat;
                toUse = m_MaskMaterial;
            }
            return toUse;
        }
        protected override void OnEnable() { base.OnEnable(); m_ShouldRecalculateStencil = true; }
        protected override void OnDisable() { base.OnDisable(); m_ShouldRecalculateStencil = true; StencilMaterial.Remove(m_MaskMaterial); m_MaskMaterial = null; }
        protected override void OnTransformParentChanged() { base.OnTransformParentChanged(); m_ShouldRecalculateStencil = true; }
        protected override void OnCanvasHierarchyChanged() { base.OnCanvasHierarchyChanged(); m_ShouldRecalculateStencil = true; }
    }

    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }

    public class Image : MaskableGraphic, ISerializationCallbackReceiver, ILayoutElement, ICanvasRaycastFilter
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        [SerializeField] private Sprite m_Sprite;
        [NonSerialized] private Sprite m_OverrideSprite;
        [SerializeField] private Type m_Type = Type.Simple;
        [Range(0f, 1f)] [SerializeField] private float m_FillAmount = 1f;
        protected Image() { useLegacyMeshGeneration = false; }
        public Sprite sprite { get => m_Sprite; set { if (m_Sprite == value) return; m_Sprite = value; SetAllDirty(); } }
        public Sprite overrideSprite { get => activeSprite; set { m_OverrideSprite = value; SetAllDirty(); } }
        private Sprite activeSprite => m_OverrideSprite != null ? m_OverrideSprite : sprite;
        public Type type { get => m_Type; set { m_Type = value; SetVerticesDirty(); } }
        public float fillAmount { get => m_FillAmount; set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); } }
        /// <summary>
        /// The stub always divides by 100, unlike Unity, which divides by the canvas's reference
        /// pixels per unit and the image's multiplier. For example, a sprite with 200 pixels per
        /// unit gives 2 here, and a 64-pixel-wide sprite then has a preferred width of 32.
        /// </summary>
        public float pixelsPerUnit => activeSprite != null ? activeSprite.pixelsPerUnit / 100f : 1f;
        public override Texture mainTexture => activeSprite != null ? activeSprite.texture : base.mainTexture;
        public override Material material { get => base.material; set => base.material = value; }
        public virtual void OnBeforeSerialize() { }
        public virtual void OnAfterDeserialize() { }
        public override void SetNativeSize()
        {
            if (activeSprite == null) return;
            float w = activeSprite.rect.width / pixelsPerUnit, h = activeSprite.rect.height / pixelsPerUnit;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(w, h);
        }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0f;
        /// <summary>
        /// The image type is ignored. For Sliced and Tiled images Unity uses the minimum size set
        /// by the sprite's borders, not the full sprite rect.
        /// </summary>
        public virtual float preferredWidth => activeSprite == null ? 0f : activeSprite.rect.width / pixelsPerUnit;
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => 0f;
        public virtual float preferredHeight => activeSprite == null ? 0f : activeSprite.rect.height / pixelsPerUnit;
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;
        public override bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera) => true;
        /// <summary>
        /// The mesh is always the base colour quad with UVs from 0 to 1, whatever the type,
        /// fillAmount or sprite UVs. Unity builds sliced, tiled and filled meshes and maps them to
        /// the sprite's atlas UVs.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper toFill) => base.OnPopulateMesh(toFill);
    }

    public interface ICanvasRaycastFilter { bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera); }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        [SerializeField] private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);
        protected RawImage() { useLegacyMeshGeneration = false; }
        public Texture texture { get => m_Texture; set { if (m_Texture == value) return; m_Texture = value; SetVerticesDirty(); SetMaterialDirty(); } }
        /// <summary>
        /// The uvRect is never applied to the mesh, because the inherited quad always uses UVs 0 to
        /// 1. Unity maps the quad's UVs to uvRect.
        /// </summary>
        public Rect uvRect { get => m_UVRect; set { if (m_UVRect == value) return; m_UVRect = value; SetVerticesDirty(); } }
        public override Texture mainTexture => m_Texture != null ? m_Texture : base.mainTexture;
        public override void SetNativeSize()
        {
            var tex = mainTexture; if (tex == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(tex.width * uvRect.width, tex.height * uvRect.height);
        }
    }

    [Serializable]
    public class FontData : ISerializationCallbackReceiver
    {
        [SerializeField] private Font m_Font;
        [SerializeField] private int m_FontSize = 14;
        [SerializeField] private int m_MinSize = 10;
        [SerializeField] private int m_MaxSize = 40;
        [SerializeField] private HorizontalWrapMode m_HorizontalOverflow;
        [SerializeField] private float m_LineSpacing = 1f;
        public static FontData defaultFontData => new FontData();
        public Font font { get => m_Font; set => m_Font = value; }
        public int fontSize { get => m_FontSize; set => m_FontSize = value; }
        public int minSize { get => m_MinSize; set => m_MinSize = value; }
        public int maxSize { get => m_MaxSize; set => m_MaxSize = value; }
        public HorizontalWrapMode horizontalOverflow { get => m_HorizontalOverflow; set => m_HorizontalOverflow = value; }
        public float lineSpacing { get => m_LineSpacing; set => m_LineSpacing = value; }
        void ISerializationCallbackReceiver.OnBeforeSerialize() { }
        void ISerializationCallbackReceiver.OnAfterDeserialize() { }
    }

    public class Text : MaskableGraphic, ILayoutElement
    {
        [SerializeField] private FontData m_FontData = FontData.defaultFontData;
        [TextArea(3, 10)] [SerializeField] protected string m_Text = string.Empty;
        protected Text() { useLegacyMeshGeneration = false; }
        public virtual string text { get => m_Text; set { if (string.IsNullOrEmpty(value)) { if (string.IsNullOrEmpty(m_Text)) return; m_Text = ""; SetVerticesDirty(); } else if (m_Text != value) { m_Text = value; SetVerticesDirty(); SetLayoutDirty(); } } }
        public Font font { get => m_FontData.font; set { m_FontData.font = value; SetAllDirty(); } }
        /// <summary>
        /// Setting fontSize, horizontalOverflow or lineSpacing marks nothing dirty here, unlike
        /// Unity, which marks vertices and layout dirty. Preferred sizes still read the new values
        /// the next time they are asked for.
        /// </summary>
        public int fontSize { get => m_FontData.fontSize; set => m_FontData.fontSize = value; }
        public HorizontalWrapMode horizontalOverflow { get => m_FontData.horizontalOverflow; set => m_FontData.horizontalOverflow = value; }
        public float lineSpacing { get => m_FontData.lineSpacing; set => m_FontData.lineSpacing = value; }
        public override Texture mainTexture => font != null && font.material != null && font.material.mainTexture != null ? font.material.mainTexture : base.mainTexture;
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0f;
        /// <summary>
        /// This uses TextMeasure, not font metrics as Unity does. For example, "Ab" at size 10
        /// counts each character as half an em: 5 + 5 = 10.
        /// </summary>
        public virtual float preferredWidth => TextMeasure.Width(m_Text, fontSize);
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => 0f;
        /// <summary>
        /// Each line counts once, or, when wrapping and the rect width is above 0, as many lines as
        /// its width needs. For example, "Ab" at size 10 in a rect 4 wide measures 10 and needs
        /// ceil(10/4) = 3 lines, giving 3 × 10 × 1.2 × 1 = 36.
        /// </summary>
        public virtual float preferredHeight => TextMeasure.Height(m_Text, fontSize, rectTransform != null ? rectTransform.rect.width : 0f, horizontalOverflow == HorizontalWrapMode.Wrap, lineSpacing);
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;
    }

    /// <summary>Rough text measure: a CJK character is one em wide, others half an em; lines are 1.2 em high.</summary>
    internal static class TextMeasure
    {
        private static float CharW(char c, int size) => c > 0x2E80 ? size : c == '\n' ? 0f : size * 0.5f;
        internal static float Width(string s, int size)
        {
            if (string.IsNullOrEmpty(s)) return 0f;
            float best = 0f, cur = 0f;
            foreach (var line in StripTags(s).Split('\n')) { cur = 0f; foreach (char c in line) cur += CharW(c, size); best = Mathf.Max(best, cur); }
            return best;
        }
        internal static float Height(string s, int size, float width, bool wrap, float spacing)
        {
            if (string.IsNullOrEmpty(s)) return 0f;
            int lines = 0;
            foreach (var line in StripTags(s).Split('\n'))
            {
                float w = 0f; foreach (char c in line) w += CharW(c, size);
                lines += wrap && width > 0f ? Math.Max(1, Mathf.CeilToInt(w / width)) : 1;
            }
            return lines * size * 1.2f * spacing;
        }
        internal static string StripTags(string s)
        {
            var sb = new System.Text.StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '<') { int j = s.IndexOf('>', i); if (j > i) { i = j; continue; } }
                sb.Append(s[i]);
            }
            return sb.ToString();
        }
    }

    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    public class Mask : UIBehaviour, IMaterialModifier
    {
        private Graphic m_Graphic;
        protected Mask() { }
        public RectTransform rectTransform => transform as RectTransform;
        public Graphic graphic => m_Graphic ??= Peek<Graphic>();
        public virtual bool MaskEnabled() => IsActive() && graphic != null;
        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) => true;
        /// <summary>
        /// The material is returned unchanged, unlike Unity, which adds a stencil material that
        /// writes the mask's bit. Masked children still get a stencil-testing material through
        /// MaskableGraphic.
        /// </summary>
        public virtual Material GetModifiedMaterial(Material baseMaterial) => baseMaterial;
    }
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour, IClipper, ICanvasRaycastFilter
    {
        [SerializeField] private Vector4 m_Padding;
        protected RectMask2D() { }
        public Vector4 padding { get => m_Padding; set => m_Padding = value; }
        public Rect canvasRect => rectTransform.rect;
        public RectTransform rectTransform => transform as RectTransform;
        /// <summary>
        /// Always true here, and no clipping is done. Unity's RectMask2D clips its children to its
        /// padded rect and rejects raycasts outside it.
        /// </summary>
        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) => true;
    }
    public interface IClipper { }

    public class MaskUtilities
    {
        public static Transform FindRootSortOverrideCanvas(Transform start)
        {
            Canvas found = null;
            for (var t = start; t != null; t = t.parent) { var c = t.Peek<Canvas>(); if (c != null && c.isActiveAndEnabled) { found = c; if (c.overrideSorting) break; } }
            return found != null ? found.transform : null;
        }
        public static int GetStencilDepth(Transform transform, Transform stopAfter)
        {
            int depth = 0;
            if (transform == stopAfter) return depth;
            var t = transform.parent;
            while (t != null)
            {
                var m = t.Peek<Mask>();
                if (m != null && m.MaskEnabled()) depth++;
                if (t == stopAfter) break;
                t = t.parent;
            }
            return depth;
        }
    }

    public static class StencilMaterial
    {
        private sealed class Entry { public Material base_, custom; public int stencilId, readMask, writeMask, count; public StencilOp op; public CompareFunction compare; public ColorWriteMask colorMask; }
        private static readonly List<Entry> s_List = new List<Entry>();
        public static Material Add(Material baseMat, int stencilID, StencilOp operation, CompareFunction compareFunction, ColorWriteMask colorWriteMask) => Add(baseMat, stencilID, operation, compareFunction, colorWriteMask, 255, 255);
        public static Material Add(Material baseMat, int stencilID, StencilOp operation, CompareFunction compareFunction, ColorWriteMask colorWriteMask, int readMask, int writeMask)
        {
            if (baseMat == null) return null;
            foreach (var e in s_List)
                if (e.base_ == baseMat && e.stencilId == stencilID && e.op == operation && e.compare == compareFunction && e.readMask == readMask && e.writeMask == writeMask && e.colorMask == colorWriteMask) { e.count++; return e.custom; }
            var n = new Entry { base_ = baseMat, custom = new Material(baseMat) { name = "Stencil Id:" + stencilID + ", Op:" + operation + ", Comp:" + compareFunction + ", " + baseMat.name }, stencilId = stencilID, op = operation, compare = compareFunction, readMask = readMask, writeMask = writeMask, colorMask = colorWriteMask, count = 1 };
            n.custom.SetInt("_Stencil", stencilID); n.custom.SetInt("_StencilOp", (int)operation); n.custom.SetInt("_StencilComp", (int)compareFunction);
            n.custom.SetInt("_StencilReadMask", readMask); n.custom.SetInt("_StencilWriteMask", writeMask); n.custom.SetInt("_ColorMask", (int)colorWriteMask);
            s_List.Add(n);
            return n.custom;
        }
        public static void Remove(Material customMat)
        {
            if (customMat == null) return;
            var e = s_List.Find(x => x.custom == customMat);
            if (e == null) return;
            if (--e.count == 0) s_List.Remove(e);
        }
        public static void ClearAll() => s_List.Clear();
    }

    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        [NonSerialized] private Graphic m_Graphic;
        protected BaseMeshEffect() { }
        protected Graphic graphic => m_Graphic ??= Peek<Graphic>();
        protected override void OnEnable() { base.OnEnable(); if (graphic != null) graphic.SetVerticesDirty(); }
        protected override void OnDisable() { if (graphic != null) graphic.SetVerticesDirty(); base.OnDisable(); }
        protected override void OnDidApplyAnimationProperties() { if (graphic != null) graphic.SetVerticesDirty(); base.OnDidApplyAnimationProperties(); }
        public virtual void ModifyMesh(Mesh mesh) { }
        public abstract void ModifyMesh(VertexHelper vh);
    }
    public class Shadow : BaseMeshEffect
    {
        [SerializeField] private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        [SerializeField] private Vector2 m_EffectDistance = new Vector2(1f, -1f);
        [SerializeField] private bool m_UseGraphicAlpha = true;
        protected Shadow() { }
        public Color effectColor { get => m_EffectColor; set { m_EffectColor = value; if (graphic != null) graphic.SetVerticesDirty(); } }
        public Vector2 effectDistance { get => m_EffectDistance; set { m_EffectDistance = value; if (graphic != null) graphic.SetVerticesDirty(); } }
        protected void ApplyShadow(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
        {
            for (int i = start; i < end; i++)
            {
                var vt = verts[i]; verts.Add(vt);
                var v = vt.position; v.x += x; v.y += y; vt.position = v;
                var c = color; if (m_UseGraphicAlpha) c.a = (byte)(c.a * verts[i].color.a / 255); vt.color = c;
                verts[i] = vt;
            }
        }
        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            var output = new List<UIVertex>(); vh.GetUIVertexStream(output);
            ApplyShadow(output, effectColor, 0, output.Count, effectDistance.x, effectDistance.y);
            vh.Clear(); vh.AddUIVertexTriangleStream(output);
        }
    }
    public class Outline : Shadow
    {
        protected Outline() { }
        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            var verts = new List<UIVertex>(); vh.GetUIVertexStream(verts);
            int n = verts.Count, start = 0, end = n;
            ApplyShadow(verts, effectColor, start, end, effectDistance.x, effectDistance.y); start = end; end = verts.Count;
            ApplyShadow(verts, effectColor, start, end, effectDistance.x, -effectDistance.y); start = end; end = verts.Count;
            ApplyShadow(verts, effectColor, start, end, -effectDistance.x, effectDistance.y); start = end; end = verts.Count;
            ApplyShadow(verts, effectColor, start, end, -effectDistance.x, -effectDistance.y);
            vh.Clear(); vh.AddUIVertexTriangleStream(verts);
        }
    }
    public class PositionAsUV1 : BaseMeshEffect
    {
        protected PositionAsUV1() { }
        public override void ModifyMesh(VertexHelper vh)
        {
            var v = new UIVertex();
            for (int i = 0; i < vh.currentVertCount; i++) { vh.PopulateUIVertex(ref v, i); v.uv1 = new Vector2(v.position.x, v.position.y); vh.SetUIVertex(v, i); }
        }
    }
}

namespace UnityEngine
{
    [Serializable]
    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Color32 color;
        public Vector4 uv0, uv1, uv2, uv3;
        public static UIVertex simpleVert = new UIVertex { position = Vector3.zero, normal = Vector3.back, tangent = new Vector4(1f, 0f, 0f, -1f), color = new Color32(255, 255, 255, 255), uv0 = Vector4.zero, uv1 = Vector4.zero };
    }

    public sealed class TextGenerator
    {
        private readonly string m_Text; private readonly int m_Size;
        public TextGenerator() : this("", 14) { }
        public TextGenerator(int initialCapacity) : this("", 14) { }
        internal TextGenerator(string text, int size) { m_Text = text ?? ""; m_Size = size; }
        /// <summary>
        /// The count is taken only from newline splits of the constructor text, so wrapping is not
        /// counted. Unity reports the line count from the last text generation.
        /// </summary>
        public int lineCount => m_Text.Split('\n').Length;
    }
    public struct TextGenerationSettings
    {
        public Font font; public Color color; public int fontSize; public float lineSpacing; public bool richText; public float scaleFactor; public FontStyle fontStyle;
        public TextAnchor textAnchor; public bool alignByGeometry; public bool resizeTextForBestFit; public int resizeTextMinSize; public int resizeTextMaxSize; public bool updateBounds;
        public VerticalWrapMode verticalOverflow; public HorizontalWrapMode horizontalOverflow; public Vector2 generationExtents; public Vector2 pivot; public bool generateOutOfBounds;
    }
}
