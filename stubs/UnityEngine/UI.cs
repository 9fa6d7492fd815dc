// Stands in for Unity's UI package (UnityEngine.UI, Canvas, EventSystems.UIBehaviour) and UnityEngine.Events.
// No renderer and no layout engine: the components hold their state; a root Canvas covers the screen in pixels.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal static void Call(Action call)
        {
            try { call(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        public void Invoke() { foreach (UnityAction c in calls.ToArray()) Call(() => c()); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> c in calls.ToArray()) Call(() => c(arg0)); }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }
}

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        /// <summary>
        /// This does nothing here, as there is no layout or geometry to bring up to date; Unity
        /// rebuilds canvas layouts and meshes.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ScaleWithScreenSize }
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution = new Vector2(800, 600);
        public float matchWidthOrHeight;

        // The scale that Unity's MatchWidthOrHeight screen match mode gives.
        internal float Factor()
        {
            float w = Mathf.Log(Screen.width / referenceResolution.x, 2), h = Mathf.Log(Screen.height / referenceResolution.y, 2);
            return Mathf.Pow(2, w + (h - w) * matchWidthOrHeight);
        }
    }

    public class Graphic : UIBehaviour
    {
        static Material defaultMat;
        public static Material defaultGraphicMaterial => defaultMat ?? (defaultMat = new Material(Shader.Find("UI/Default")));
        Material mat;
        public Color color = Color.white;
        public virtual Material material { get => mat ?? defaultGraphicMaterial; set => mat = value; }
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
        public Font font;
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        public bool preserveAspect;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        /// <summary>
        /// This does nothing here; Unity makes the object the EventSystem's selected object.
        /// </summary>
        public virtual void Select() { }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class InputField : Selectable
    {
        /// <summary>
        /// This is a plain field here, so setting it fires no onValueChanged event as Unity's text
        /// setter does.
        /// </summary>
        public string text = "";
    }

    public class ScrollRect : UIBehaviour
    {
        public class ScrollRectEvent : UnityEvent<Vector2> { }
        public RectTransform content;
        public RectTransform viewport;
        public bool horizontal = true, vertical = true;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
        Vector2 prevPos, prevSize, prevView;

        RectTransform View => viewport != null ? viewport : (RectTransform)transform;

        // The view's rect and the content's bounds in the view's space, as Unity's ScrollRect bounds them.
        void Bounds(int axis, out float viewMin, out float viewSize, out float contentMin, out float contentSize)
        {
            RectTransform v = View;
            Rect vr = v.rect, cr = content.rect;
            Vector3 a = v.InverseTransformPoint(content.TransformPoint(cr.min)), b = v.InverseTransformPoint(content.TransformPoint(cr.max));
            viewMin = axis == 0 ? vr.xMin : vr.yMin;
            viewSize = axis == 0 ? vr.width : vr.height;
            contentMin = Math.Min(a[axis], b[axis]);
            contentSize = Math.Abs(b[axis] - a[axis]);
            if (contentSize < viewSize)
            {
                // Content smaller than the view counts as view-sized, grown about its pivot.
                float excess = viewSize - contentSize, pivot = axis == 0 ? content.pivot.x : content.pivot.y;
                contentMin += contentSize / 2 - excess * (pivot - 0.5f) - viewSize / 2;
                contentSize = viewSize;
            }
        }

        float GetNormalized(int axis)
        {
            Bounds(axis, out float vmin, out float vsize, out float cmin, out float csize);
            if (csize <= vsize) return vmin > cmin ? 1 : 0;
            return (vmin - cmin) / (csize - vsize);
        }

        void SetNormalized(float value, int axis)
        {
            Bounds(axis, out float vmin, out float vsize, out float cmin, out float csize);
            float delta = vmin - value * (csize - vsize) - cmin;
            Vector2 p = content.anchoredPosition;
            if (axis == 0) p.x += delta; else p.y += delta;
            content.anchoredPosition = p;
        }

        public float horizontalNormalizedPosition { get => GetNormalized(0); set => SetNormalized(value, 0); }
        public float verticalNormalizedPosition { get => GetNormalized(1); set => SetNormalized(value, 1); }
        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); }
        }

        void Remember()
        {
            prevPos = content.anchoredPosition;
            prevSize = content.rect.size;
            prevView = View.rect.size;
        }

        void OnEnable() { if (content != null) Remember(); }

        void LateUpdate()
        {
            if (content == null) return;
            if (content.anchoredPosition != prevPos || content.rect.size != prevSize || View.rect.size != prevView)
            {
                Remember();
                onValueChanged.Invoke(normalizedPosition);
            }
        }
    }

    /// <summary>
    /// This arranges nothing here; Unity's layout group positions and sizes its children in a row.
    /// </summary>
    public class HorizontalLayoutGroup : UIBehaviour { }
}
