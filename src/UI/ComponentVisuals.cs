using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{
	/// <summary>
	/// The look of a custom selectable, polled by its owner each frame: the background eases to the
	/// design's colour tinted by the strongest state (pressed, then selected, then highlighted).
	/// </summary>
	public class ComponentVisuals : MonoBehaviour
	{
		public enum Design
		{
			Plain,
			DarkBackground
		}

		[Header("Design")]
		[SerializeField] private Design design = Design.Plain;
		[SerializeField] private Graphic background;
		[SerializeField] private Color plainColor = Color.white;
		[SerializeField] private Color darkBackgroundColor = new Color(0.1f, 0.1f, 0.1f, 0.8f);

		[Header("State Tints")]
		[SerializeField] private Color normalTint = Color.white;
		[SerializeField] private Color highlightedTint = new Color(0.9f, 0.9f, 0.9f, 1f);
		[SerializeField] private Color selectedTint = new Color(0.8f, 0.8f, 0.8f, 1f);
		[SerializeField] private Color pressedTint = new Color(0.6f, 0.6f, 0.6f, 1f);
		[SerializeField, Min(0.01f)] private float fadeDuration = 0.1f;

		protected bool pressed;
		protected bool highlighted;
		protected bool selected;

		/// <summary>
		/// Selected is the event system's selection, or forceSelected. Unscaled time keeps the
		/// fade running in paused menus.
		/// </summary>
		public virtual void UpdateVisuals(bool isPressed, bool isHighlighted, bool forceSelected = false)
		{
			pressed = isPressed;
			highlighted = isHighlighted;
			selected = forceSelected || (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject);

			if (background == null)
			{
				return;
			}

			Color tint = pressed ? pressedTint : selected ? selectedTint : highlighted ? highlightedTint : normalTint;
			Color target = (design == Design.DarkBackground ? darkBackgroundColor : plainColor) * tint;
			background.color = Color.Lerp(background.color, target, Mathf.Clamp01(Time.unscaledDeltaTime / fadeDuration));
		}

		/// <summary>
		/// The background takes the new design's colour at once, without fading.
		/// </summary>
		public void SetDesign(Design value)
		{
			design = value;
			if (background != null)
			{
				background.color = (design == Design.DarkBackground ? darkBackgroundColor : plainColor) * normalTint;
			}
		}
	}
}
