// Stand-in for the Unity engine's uGUI (UnityEngine.UI, Canvas, CanvasGroup, UnityEngine.EventSystems)
// (engine not rebuilt): the widgets keep the values set on them and draw nothing; a tap is the widget's
// event fired by whoever taps (the host or a test).
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public enum RenderMode { WorldSpace = 2 }

	public sealed class Canvas : Behaviour
	{
		public RenderMode renderMode { get; set; }
		public Camera worldCamera { get; set; }
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
	}

	public sealed class CanvasGroup : Behaviour
	{
		public bool interactable { get; set; } = true;
	}
}

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour { }

	public class PointerEventData { }
	public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
	public class Graphic : UIBehaviour
	{
		public virtual Color color { get; set; } = Color.white;
	}

	public class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		public virtual string text { get; set; } = "";
		public int fontSize { get; set; } = 14;
		public bool resizeTextForBestFit { get; set; }
		public int resizeTextMaxSize { get; set; } = 40;
	}

	public class Image : MaskableGraphic
	{
		public float fillAmount { get; set; } = 1f;
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable { get; set; } = true;
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}

	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool> { }
		public ToggleEvent onValueChanged = new ToggleEvent();
		bool m_isOn;
		// Setting a new value fires onValueChanged, as in the engine.
		public bool isOn
		{
			get => m_isOn;
			set { if (m_isOn == value) return; m_isOn = value; onValueChanged.Invoke(value); }
		}
	}

	public class InputField : Selectable
	{
		public class OnChangeEvent : UnityEvent<string> { }
		public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
		string m_text = "";
		// Setting a new text fires onValueChanged, as typing or the engine's setter does.
		public string text
		{
			get => m_text;
			set { value ??= ""; if (m_text == value) return; m_text = value; onValueChanged.Invoke(value); }
		}
	}

	public abstract class LayoutGroup : UIBehaviour { }

	public class RectMask2D : UIBehaviour
	{
		public RectTransform rectTransform => (RectTransform)transform;
	}
}
