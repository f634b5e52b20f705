// Stand-in for the UI controls (UnityEngine.UI): selection, navigation and values that raise their events.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[Serializable]
	public struct ColorBlock
	{
		public Color normalColor;
		public Color highlightedColor;
		public Color pressedColor;
		public Color selectedColor;
		public Color disabledColor;
		public float colorMultiplier;
		public float fadeDuration;

		public static ColorBlock defaultColorBlock => new ColorBlock
		{
			normalColor = Color.white,
			highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1),
			pressedColor = new Color(0.78f, 0.78f, 0.78f, 1),
			selectedColor = new Color(0.96f, 0.96f, 0.96f, 1),
			disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
			colorMultiplier = 1,
			fadeDuration = 0.1f
		};
	}

	[Serializable]
	public struct Navigation
	{
		[Flags]
		public enum Mode
		{
			None = 0,
			Horizontal = 1,
			Vertical = 2,
			Automatic = 3,
			Explicit = 4
		}

		public Mode mode;
		public Selectable selectOnUp;
		public Selectable selectOnDown;
		public Selectable selectOnLeft;
		public Selectable selectOnRight;

		public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
	}

	[RequireComponent(typeof(RectTransform))]
	public class Selectable : UIBehaviour
	{
		public enum Transition
		{
			None,
			ColorTint
		}

		private static readonly List<Selectable> enabledSelectables = new List<Selectable>();

		[SerializeField] private Navigation m_Navigation = Navigation.defaultNavigation;
		/// <summary>
		/// The tint is never applied here, while Unity's Selectable fades the target graphic to the
		/// ColorBlock color for its current state.
		/// </summary>
		[SerializeField] private Transition m_Transition = Transition.ColorTint;
		[SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
		[SerializeField] private Graphic m_TargetGraphic;
		[SerializeField] private bool m_Interactable = true;

		public Navigation navigation
		{
			get => m_Navigation;
			set => m_Navigation = value;
		}

		public Transition transition
		{
			get => m_Transition;
			set => m_Transition = value;
		}

		public ColorBlock colors
		{
			get => m_Colors;
			set => m_Colors = value;
		}

		/// <summary>Turning it off while selected clears the selection, as Unity does.</summary>
		public bool interactable
		{
			get => m_Interactable;
			set
			{
				if (m_Interactable == value)
				{
					return;
				}
				m_Interactable = value;
				if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
				{
					EventSystem.current.SetSelectedGameObject(null);
				}
			}
		}

		/// <summary>Interactable and not turned off by a CanvasGroup above it.</summary>
		public virtual bool IsInteractable()
		{
			if (!m_Interactable)
			{
				return false;
			}
			for (Transform t = transform; t != null; t = t.parent)
			{
				CanvasGroup group = t.GetComponent<CanvasGroup>();
				if (group != null && group.enabled)
				{
					if (!group.interactable)
					{
						return false;
					}
					if (group.ignoreParentGroups)
					{
						break;
					}
				}
			}
			return true;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			enabledSelectables.Add(this);
		}

		protected override void OnDisable()
		{
			enabledSelectables.Remove(this);
			base.OnDisable();
		}

		/// <summary>No pointer events reach the controls here, so none is pressed or under the pointer.</summary>
		protected bool IsPressed() => false;

		protected bool IsHighlighted() => false;

		public virtual void Select()
		{
			if (EventSystem.current == null || EventSystem.current.alreadySelecting)
			{
				return;
			}
			EventSystem.current.SetSelectedGameObject(gameObject);
		}

		public Selectable FindSelectableOnLeft() => Find(Vector3.left, m_Navigation.selectOnLeft, Navigation.Mode.Horizontal);

		public Selectable FindSelectableOnRight() => Find(Vector3.right, m_Navigation.selectOnRight, Navigation.Mode.Horizontal);

		public Selectable FindSelectableOnUp() => Find(Vector3.up, m_Navigation.selectOnUp, Navigation.Mode.Vertical);

		public Selectable FindSelectableOnDown() => Find(Vector3.down, m_Navigation.selectOnDown, Navigation.Mode.Vertical);

		/// <summary>Explicit: the set neighbour. Automatic: the enabled, interactable selectable most in that direction from this one's centre.</summary>
		private Selectable Find(Vector3 direction, Selectable explicitTarget, Navigation.Mode axis)
		{
			if (m_Navigation.mode == Navigation.Mode.Explicit)
			{
				return explicitTarget;
			}
			if ((m_Navigation.mode & axis) == 0)
			{
				return null;
			}
			direction = transform.rotation * direction;
			// The search starts from this selectable's centre, while Unity's starts from the point
			// on its rect edge in that direction, so close or overlapping neighbours can rank
			// differently.
			Vector3 origin = Center(this);
			Selectable best = null;
			float bestScore = 0;
			foreach (Selectable candidate in enabledSelectables)
			{
				if (candidate == this || !candidate.IsInteractable() || candidate.navigation.mode == Navigation.Mode.None)
				{
					continue;
				}
				Vector3 offset = Center(candidate) - origin;
				float dot = Vector3.Dot(direction, offset);
				if (dot <= 0)
				{
					continue;
				}
				float score = dot / offset.sqrMagnitude;
				if (score > bestScore)
				{
					bestScore = score;
					best = candidate;
				}
			}
			return best;
		}

		private static Vector3 Center(Selectable selectable)
		{
			return selectable.transform is RectTransform rect ? rect.TransformPoint(rect.rect.center) : selectable.transform.position;
		}

		public virtual void OnMove(AxisEventData eventData)
		{
			Selectable target = eventData.moveDir switch
			{
				MoveDirection.Left => FindSelectableOnLeft(),
				MoveDirection.Right => FindSelectableOnRight(),
				MoveDirection.Up => FindSelectableOnUp(),
				MoveDirection.Down => FindSelectableOnDown(),
				_ => null
			};
			if (target != null && target.IsActive())
			{
				eventData.selectedObject = target.gameObject;
			}
		}
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent
		{
		}

		[SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick
		{
			get => m_OnClick;
			set => m_OnClick = value;
		}

		/// <summary>A click acts only on an active, interactable button.</summary>
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			// The pointer button is not checked here, while Unity's Button reacts only to left
			// clicks.
			if (IsActive() && IsInteractable())
			{
				m_OnClick.Invoke();
			}
		}
	}

	/// <summary>
	/// Clicks and submits do not flip this toggle here, while Unity's Toggle switches isOn on a
	/// left click or a submit.
	/// </summary>
	public class Toggle : Selectable
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		[SerializeField] private ToggleGroup m_Group;
		[SerializeField] private bool m_IsOn;
		public ToggleEvent onValueChanged = new ToggleEvent();

		public bool isOn
		{
			get => m_IsOn;
			set => Set(value, true);
		}

		public void SetIsOnWithoutNotify(bool value) => Set(value, false);

		private void Set(bool value, bool sendCallback)
		{
			if (m_IsOn == value)
			{
				return;
			}
			m_IsOn = value;
			if (m_Group != null && m_Group.isActiveAndEnabled && IsActive() && (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)))
			{
				m_IsOn = true;
				m_Group.NotifyToggleOn(this, sendCallback);
			}
			if (sendCallback)
			{
				onValueChanged.Invoke(m_IsOn);
			}
		}

		private void SetGroup(ToggleGroup value)
		{
			if (m_Group != null)
			{
				m_Group.UnregisterToggle(this);
			}
			if (value != null)
			{
				value.RegisterToggle(this);
				if (m_IsOn)
				{
					value.NotifyToggleOn(this);
				}
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			SetGroup(m_Group);
		}

		protected override void OnDisable()
		{
			SetGroup(null);
			base.OnDisable();
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		[SerializeField] private bool m_AllowSwitchOff;
		[NonSerialized] private readonly List<Toggle> toggles = new List<Toggle>();

		public bool allowSwitchOff
		{
			get => m_AllowSwitchOff;
			set => m_AllowSwitchOff = value;
		}

		public void RegisterToggle(Toggle toggle)
		{
			if (!toggles.Contains(toggle))
			{
				toggles.Add(toggle);
			}
		}

		public void UnregisterToggle(Toggle toggle) => toggles.Remove(toggle);

		/// <summary>Turns the group's other toggles off.</summary>
		public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
		{
			// No membership check here, while Unity's ToggleGroup throws an ArgumentException when
			// the toggle is not in the group.
			foreach (Toggle other in toggles.ToArray())
			{
				if (other == toggle)
				{
					continue;
				}
				if (sendCallback)
				{
					other.isOn = false;
				}
				else
				{
					other.SetIsOnWithoutNotify(false);
				}
			}
		}

		public bool AnyTogglesOn() => toggles.Exists(t => t.isOn);
	}

	/// <summary>
	/// Nothing is drawn and no input is handled here, so the value changes only through code, while
	/// Unity's Slider also places its fill and handle and follows drags and move keys.
	/// </summary>
	public class Slider : Selectable
	{
		public enum Direction
		{
			LeftToRight,
			RightToLeft,
			TopToBottom = 3
		}

		[Serializable]
		public class SliderEvent : UnityEvent<float>
		{
		}

		[SerializeField] private Direction m_Direction;
		[SerializeField] private float m_MinValue;
		[SerializeField] private float m_MaxValue = 1;
		[SerializeField] private bool m_WholeNumbers;
		[SerializeField] protected float m_Value;
		[SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

		public Direction direction
		{
			get => m_Direction;
			set => m_Direction = value;
		}

		public float minValue
		{
			get => m_MinValue;
			set
			{
				m_MinValue = value;
				Set(m_Value);
			}
		}

		public float maxValue
		{
			get => m_MaxValue;
			set
			{
				m_MaxValue = value;
				Set(m_Value);
			}
		}

		public bool wholeNumbers
		{
			get => m_WholeNumbers;
			set
			{
				m_WholeNumbers = value;
				Set(m_Value);
			}
		}

		public virtual float value
		{
			get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value;
			set => Set(value);
		}

		public SliderEvent onValueChanged
		{
			get => m_OnValueChanged;
			set => m_OnValueChanged = value;
		}

		public virtual void SetValueWithoutNotify(float input) => Set(input, false);

		/// <summary>Clamps to min/max, rounds when wholeNumbers, and raises onValueChanged on a change.</summary>
		protected virtual void Set(float input, bool sendCallback = true)
		{
			float newValue = Mathf.Clamp(input, minValue, maxValue);
			if (m_WholeNumbers)
			{
				newValue = Mathf.Round(newValue);
			}
			if (m_Value == newValue)
			{
				return;
			}
			m_Value = newValue;
			if (sendCallback)
			{
				m_OnValueChanged.Invoke(newValue);
			}
		}

		protected virtual void Update()
		{
		}
	}

	public class Scrollbar : Selectable
	{
		public enum Direction
		{
			LeftToRight,
			RightToLeft,
			BottomToTop,
			TopToBottom
		}

		[Serializable]
		public class ScrollEvent : UnityEvent<float>
		{
		}

		[SerializeField] private Direction m_Direction;
		[SerializeField] private float m_Value;
		[SerializeField] private float m_Size = 0.2f;
		[SerializeField] private int m_NumberOfSteps;
		[SerializeField] private ScrollEvent m_OnValueChanged = new ScrollEvent();

		public Direction direction
		{
			get => m_Direction;
			set => m_Direction = value;
		}

		/// <summary>0 to 1, snapped to the steps when numberOfSteps is over 1; a change raises onValueChanged.</summary>
		public float value
		{
			get => m_NumberOfSteps > 1 ? Mathf.Round(m_Value * (m_NumberOfSteps - 1)) / (m_NumberOfSteps - 1) : m_Value;
			set => Set(value, true);
		}

		public float size
		{
			get => m_Size;
			set => m_Size = Mathf.Clamp01(value);
		}

		public int numberOfSteps
		{
			get => m_NumberOfSteps;
			set => m_NumberOfSteps = value;
		}

		public virtual void SetValueWithoutNotify(float input) => Set(input, false);

		private void Set(float input, bool sendCallback)
		{
			float old = value;
			m_Value = Mathf.Clamp01(input);
			if (old != value && sendCallback)
			{
				m_OnValueChanged.Invoke(value);
			}
		}
	}

	public enum CanvasUpdate
	{
		PostLayout = 2
	}

	/// <summary>
	/// There is no dragging, wheel scrolling, inertia or elasticity here, so the content moves only
	/// when a normalized position is set.
	/// </summary>
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour
	{
		[Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2>
		{
		}

		[SerializeField] private RectTransform m_Content;
		[SerializeField] private RectTransform m_Viewport;
		[SerializeField] private Scrollbar m_HorizontalScrollbar;
		[SerializeField] private Scrollbar m_VerticalScrollbar;
		[SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

		public RectTransform content
		{
			get => m_Content;
			set => m_Content = value;
		}

		public RectTransform viewport
		{
			get => m_Viewport;
			set => m_Viewport = value;
		}

		public Scrollbar verticalScrollbar
		{
			get => m_VerticalScrollbar;
			set => m_VerticalScrollbar = value;
		}

		public Vector2 normalizedPosition
		{
			get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
			set
			{
				horizontalNormalizedPosition = value.x;
				verticalNormalizedPosition = value.y;
			}
		}

		public float horizontalNormalizedPosition
		{
			get => GetNormalized(0);
			set => SetNormalized(0, value);
		}

		public float verticalNormalizedPosition
		{
			get => GetNormalized(1);
			set => SetNormalized(1, value);
		}

		/// <summary>
		/// Empty here, while in Unity the PostLayout pass updates the content bounds and the
		/// scrollbars.
		/// </summary>
		public virtual void Rebuild(CanvasUpdate executing)
		{
		}

		private RectTransform ViewRect => m_Viewport != null ? m_Viewport : transform as RectTransform;

		/// <summary>The content's rect min and size and the view's, on one axis, in the view's space (content is a child of the view).</summary>
		private bool Measure(int axis, out float contentMin, out float contentSize, out float viewMin, out float viewSize)
		{
			contentMin = contentSize = viewMin = viewSize = 0;
			if (m_Content == null || ViewRect == null)
			{
				return false;
			}
			Rect view = ViewRect.rect;
			Rect content = m_Content.rect;
			Vector3 offset = ViewRect.InverseTransformPoint(m_Content.TransformPoint(Vector3.zero));
			contentMin = content.min[axis] + offset[axis];
			contentSize = content.size[axis];
			viewMin = view.min[axis];
			viewSize = view.size[axis];
			return true;
		}

		private float GetNormalized(int axis)
		{
			if (!Measure(axis, out float contentMin, out float contentSize, out float viewMin, out float viewSize))
			{
				return 0;
			}
			if (contentSize <= viewSize)
			{
				return viewMin > contentMin ? 1 : 0;
			}
			return (viewMin - contentMin) / (contentSize - viewSize);
		}

		/// <summary>Moves the content so the view shows that part of it, updates the scrollbar, raises onValueChanged.</summary>
		private void SetNormalized(int axis, float value)
		{
			if (!Measure(axis, out float contentMin, out float contentSize, out float viewMin, out float viewSize))
			{
				return;
			}
			float newMin = viewMin - value * (contentSize - viewSize);
			Vector3 local = m_Content.localPosition;
			float delta = newMin - contentMin;
			if (Mathf.Abs(delta) > 0.001f)
			{
				local[axis] += delta;
				m_Content.localPosition = local;
			}
			Scrollbar bar = axis == 0 ? m_HorizontalScrollbar : m_VerticalScrollbar;
			if (bar != null)
			{
				bar.SetValueWithoutNotify(value);
			}
			// Raised at once on every set here, even when nothing moved, while Unity's ScrollRect
			// raises it later in LateUpdate and only when the content or view has changed.
			m_OnValueChanged.Invoke(normalizedPosition);
		}
	}
}
