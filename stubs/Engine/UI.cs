// Stand-in for Unity UI (UnityEngine.UI), its event system (UnityEngine.EventSystems) and UnityEvents
// (UnityEngine.Events): components hold their state; nothing is drawn or laid out.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal List<Delegate> calls = new List<Delegate>();
        public void RemoveAllListeners() => calls.Clear();
        internal UnityEventBase Copy()
        {
            var e = (UnityEventBase)MemberwiseClone();
            e.calls = new List<Delegate>(calls);
            return e;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        public void Invoke() { foreach (UnityAction c in calls.ToArray()) c(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> c in calls.ToArray()) c(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem
    {
        /// <summary>
        /// An event system always exists here from the start; in Unity, current stays null until an
        /// EventSystem component is enabled in the scene.
        /// </summary>
        public static EventSystem current { get; internal set; } = new EventSystem();
        public GameObject currentSelectedGameObject { get; set; }
    }

    public class PointerEventData { }

    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public Material material;
        public RectTransform rectTransform => (RectTransform)transform;
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();
        /// <summary>
        /// The alpha is set at once and duration and ignoreTimeScale are ignored, unlike Unity,
        /// which fades it over the duration.
        /// </summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => canvasRenderer.SetAlpha(alpha);
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class RawImage : Graphic { }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Toggle : Selectable
    {
        bool on;
        ToggleGroup toggleGroup;
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        public ToggleGroup group { get => toggleGroup; set { toggleGroup = value; if (on && value != null) value.TurnOffOthers(this); } }

        // Turning one on turns the others of its group off.
        public bool isOn
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                if (value && toggleGroup != null) toggleGroup.TurnOffOthers(this);
                onValueChanged.Invoke(value);
            }
        }
    }

    public class ToggleGroup : MonoBehaviour
    {
        IEnumerable<Toggle> Members => EngineLoop.objects.Where(g => g.activeInHierarchy)
            .SelectMany(g => g.components.OfType<Toggle>()).Where(t => t.group == this && t.enabled);
        internal void TurnOffOthers(Toggle on) { foreach (var t in Members.ToArray()) if (t != on) t.isOn = false; }
        public IEnumerable<Toggle> ActiveToggles() => Members.Where(t => t.isOn).ToList();
    }

    public class InputField : Selectable
    {
        public string text = "";
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }

    public class AspectRatioFitter : MonoBehaviour
    {
        public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }
        public AspectMode aspectMode;
        public float aspectRatio = 1f;
    }

    public class ScrollRect : MonoBehaviour
    {
        public float horizontalNormalizedPosition;
        public float verticalNormalizedPosition;
    }

    public class VerticalLayoutGroup : MonoBehaviour
    {
        /// <summary>
        /// These layout calls do nothing in this stub, while Unity's VerticalLayoutGroup computes
        /// sizes and positions its children.
        /// </summary>
        public void CalculateLayoutInputHorizontal() { }
        public void CalculateLayoutInputVertical() { }
        public void SetLayoutHorizontal() { }
        public void SetLayoutVertical() { }
    }

    public class GridLayoutGroup : MonoBehaviour
    {
        public Vector2 cellSize = new Vector2(100f, 100f);
        public Vector2 spacing;
    }
}
