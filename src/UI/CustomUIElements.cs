/*
 * Subclasses of Unity UI and TextMeshPro selectables. The button, dropdown and slider each fetch a
 * required ComponentVisuals in Start and feed it their pressed and highlighted state every frame;
 * the dropdown and slider also clear the built-in transition. The dropdown registers with
 * UIFunctions focus while its list blocker exists. The scrollbar and slider reroute navigation, so
 * a move along their own axis with no selectable that way changes the value instead of moving
 * selection. The slider also mirrors its value into a TMP input field and reads edits back from
 * it.
 */
namespace ObraNex.ENA4.UI
{
    using System.Collections.Generic;
    using JetBrains.Annotations;
    using LMirman.Utilities.UI;
    using NaughtyAttributes;
    using TMPro;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    #region CustomButton
    /// <summary>
    /// Custom implementation of Unity's Button component.
    /// </summary>
    [RequireComponent(typeof(ComponentVisuals))]
    public class CustomButton: Button
    {
        private ComponentVisuals componentVisuals;

        protected override void Start()
        {
            base.Start();
            // Fetched in Start, so Update relies on Start having run; the transition is left as
            // set in the inspector, unlike the dropdown and slider.
            componentVisuals = GetComponent<ComponentVisuals>();
        }

        private void Update()
        {
            componentVisuals.UpdateVisuals(IsPressed(), IsHighlighted(), false);
        }
    }
    #endregion CustomButton

    #region CustomDropDown
    /// <summary>
    /// Custom implementation of the TMP_DropDown component.
    /// </summary>
    [RequireComponent(typeof(ComponentVisuals))]
    public class CustomDropdown : TMP_Dropdown
    {
        private ComponentVisuals componentVisuals;

        protected override void Start()
        {
            base.Start();
            transition = Transition.None;
            componentVisuals = GetComponent<ComponentVisuals>();
        }

        private void Update()
        {
            componentVisuals.UpdateVisuals(IsPressed(), IsHighlighted(), false);
        }

        protected override GameObject CreateBlocker(Canvas rootCanvas)
        {
            // Registered before the base builds the blocker behind the open list, and paired with
            // RemoveFocus in DestroyBlocker.
            UIFunctions.AddFocus(this);
            return base.CreateBlocker(rootCanvas);
        }

        protected override void DestroyBlocker(GameObject blocker)
        {
            base.DestroyBlocker(blocker);
            // Removed only after the base has destroyed the blocker, mirroring the order in
            // CreateBlocker.
            UIFunctions.RemoveFocus(this);
        }
    }
    #endregion CustomDropdown

    #region CustomScrollbar
    public class CustomScrollbar : Scrollbar
    {
        [SerializeField] private float defaultStepSize = 0.1f;

        /// <summary>
        /// Inactive or non-interactable bars leave navigation to the base. Otherwise a move along
        /// the bar's axis steps the value only when no selectable lies that way, so a neighbour in
        /// that direction still receives focus.
        /// </summary>
        public override void OnMove(AxisEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
            {
                base.OnMove(eventData);
                return;
            }

            bool horizontal = direction is Direction.LeftToRight or Direction.RightToLeft;
            bool vertical = direction is Direction.BottomToTop or Direction.TopToBottom;
            // RightToLeft and TopToBottom bars grow the other way, so each step's sign flips: Left
            // on a RightToLeft bar adds StepSize.
            bool reverse = direction is Direction.RightToLeft or Direction.TopToBottom;

            switch (eventData.moveDir)
            {
                case MoveDirection.Left:
                {
                    if (horizontal && FindSelectableOnLeft() == null)
                    {
                        // Clamp01 keeps the value within 0 to 1; at 0.95 with step 0.1 a forward
                        // step gives 1, not 1.05.
                        value = Mathf.Clamp01(reverse ? value + StepSize : value - StepSize);
                    }
                    else
                    {
                        base.OnMove(eventData);
                    }
                    break;
                }
                case MoveDirection.Right:
                {
                    if (horizontal && FindSelectableOnRight() == null)
                    {
                        value = Mathf.Clamp01(reverse ? value - StepSize : value + StepSize);
                    }
                    else
                    {
                        base.OnMove(eventData);
                    }
                    break;
                }
                case MoveDirection.Up:
                {
                    if (vertical && FindSelectableOnUp() == null)
                    {
                        value = Mathf.Clamp01(reverse ? value - StepSize : value + StepSize);
                    }
                    else
                    {
                        base.OnMove(eventData);
                    }
                    break;
                }
                case MoveDirection.Down:
                {
                    if (vertical && FindSelectableOnDown() == null)
                    {
                        value = Mathf.Clamp01(reverse ? value + StepSize : value - StepSize);
                    }
                    else
                    {
                        base.OnMove(eventData);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// With numberOfSteps above 1 the step is one interval: 5 steps give 1/4 = 0.25, so values
        /// 0, 0.25, 0.5, 0.75, 1. With 0 or 1 step the serialized default is used.
        /// </summary>
        private float StepSize => numberOfSteps <= 1 ? defaultStepSize : 1f / (numberOfSteps - 1);

        /// <summary>
        /// Sets step size on the slider for gamepad movement.
        /// </summary>
        public void SetStepSize(float stepSizeValue)
        {
            // Only affects bars whose numberOfSteps is 0 or 1, since StepSize ignores the default
            // otherwise.
            defaultStepSize = stepSizeValue;
        }
    }
    #endregion CustomScrollBar

    #region CustomSlider
    /// <summary>
    /// Custom implementation of the Slider component.
    /// </summary>
    [RequireComponent(typeof(ComponentVisuals))]
    public class CustomSlider : Slider
    {
        [SerializeField] private InputFieldType inputFieldType;
        [SerializeField] private TMP_InputField inputField;

        /// <summary>
        /// Maps each mode to a .NET numeric format string for UpdateText: P formats multiply by 100
        /// as a percent (0.5 with P0 shows 50 percent), F formats give fixed decimals (F2 turns 0.5
        /// into 0.50), and "0" rounds to an integer. Every mode has an entry, so the lookup cannot
        /// miss.
        /// </summary>
        private readonly Dictionary<InputFieldType, string> fieldTypeLookup = new() { {InputFieldType.Percentage,"P0"},{InputFieldType.Percentage1,"P1"},{InputFieldType.Percentage2,"P2"},{InputFieldType.FixedPoint,"F0"},{InputFieldType.FixedPoint1,"F1"},{InputFieldType.FixedPoint2,"F2"},{InputFieldType.FixedPoint3,"F3"},{InputFieldType.RoundToInt,"0"} };

        private ComponentVisuals componentVisuals;

        /// <summary>
        /// OnMove steps by WholeStepSize when wholeNumbers is set and by FloatStepSize otherwise.
        /// Both start at 0, so a move leaves the value unchanged until the active one is assigned.
        /// </summary>
        public int WholeStepSize { get; set; }
        public float FloatStepSize { get; set; }

        protected override void Start()
        {
            base.Start();
            transition = Transition.None;
            componentVisuals = GetComponent<ComponentVisuals>();
        }

        protected override void Update()
        {
            base.Update();
            componentVisuals.UpdateVisuals(IsPressed(), IsHighlighted(), false);
        }

        /// <summary>
        /// Overridden so every value change that passes through Set, including navigation and input
        /// field edits, also refreshes the input field text.
        /// </summary>
        protected override void Set(float input, bool sendCallback = true)
        {
            base.Set(input, sendCallback);
            UpdateText();
        }

        public override void SetValueWithoutNotify(float input)
        {
            base.SetValueWithoutNotify(input);
            UpdateText();
        }

        private void UpdateText()
        {
            // Written without notify so this refresh does not raise the field's value-changed
            // event.
            inputField.SetTextWithoutNotify(value.ToString(fieldTypeLookup[inputFieldType]));
        }

        /// <summary>
        /// End-of-edit handler for the input field. Text that float.TryParse rejects under the
        /// current culture leaves both the slider and the typed text unchanged. Percentage modes
        /// expect whole percents: typing 25 sets 0.25. Set then applies the slider's range and
        /// raises onValueChanged if the value changed.
        /// </summary>
        public void InputFieldEndEdit(string value)
        {
            if (float.TryParse(value, out float fValue))
            {
                if (inputFieldType is InputFieldType.Percentage or InputFieldType.Percentage1 or InputFieldType.Percentage2)
                {
                    fValue /= 100f;
                }
                Set(fValue);
            }
        }

        //Public modes for users to access.
        [PublicAPI]
        private enum InputFieldType
        {
            Percentage,
            Percentage1,
            Percentage2,
            FixedPoint,
            FixedPoint1,
            FixedPoint2,
            FixedPoint3,
            RoundToInt
        }

        //Private axis helper
        private enum Axis { Horizontal, Vertical }
        /// <summary>
        /// Left-right directions count as horizontal; any other direction counts as vertical.
        /// </summary>
        private Axis CurrentAxis => direction is Direction.LeftToRight or Direction.RightToLeft ? Axis.Horizontal : Axis.Vertical;
        private bool ReverseValue => direction is Direction.RightToLeft or Direction.TopToBottom;

        private float StepSize => wholeNumbers ? WholeStepSize: FloatStepSize;

        /// <summary>
        /// Same routing as CustomScrollbar.OnMove, but each step goes through Set, so the slider's
        /// own range and whole-number rounding apply instead of Clamp01, the text updates and the
        /// value-changed callback can fire.
        /// </summary>
        public override void OnMove(AxisEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
            {
                base.OnMove(eventData);
                return;
            }

            switch (eventData.moveDir)
            {
                case MoveDirection.Left:
                {
                    if (CurrentAxis == Axis.Horizontal && FindSelectableOnLeft() == null)
                    {
                        // On a RightToLeft slider Left raises the value: value 3 with
                        // WholeStepSize 1 becomes 4.
                        Set(ReverseValue ? value + StepSize : value - StepSize);
                    }
                    else
                    {
                        base.OnMove(eventData);
                    }

                    break;
                }
                case MoveDirection.Right:
                {
                    if (CurrentAxis == Axis.Horizontal && FindSelectableOnRight() == null)
                    {
                        Set(ReverseValue ? value - StepSize : value + StepSize);
                    }
                    else
                    {
                        base.OnMove(eventData);
                    }

                    break;
                }
                case MoveDirection.Up:
                {
                    if (CurrentAxis == Axis.Vertical && FindSelectableOnUp() == null)
                    {
                        Set(ReverseValue ? value - StepSize : value + StepSize);
                    }
                    else
                    {
                        base.OnMove(eventData);
                    }

                    break;
                }
                case MoveDirection.Down:
                {
                    if (CurrentAxis == Axis.Vertical && FindSelectableOnDown() == null)
                    {
                        Set(ReverseValue ? value + StepSize : value - StepSize);
                    }
                    else
                    {
                        base.OnMove(eventData);
                    }

                    break;
                }
            }
        }
    }
    #endregion
}
