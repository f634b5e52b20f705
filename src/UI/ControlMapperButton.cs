/*
 * One remap row for a single action and target: a button, a full axis, or one pole of a split
 * axis. It shows the current glyph per device, enables each device's remap button according to
 * connected devices, and forwards remap clicks to ControlMapper.BeginMappingKey with that device's
 * map. It can also remove stored overrides across all three device sets. Nothing works until
 * InitializeButton has run, and UpdateOutput returns early before then.
 */
using System;
using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using NaughtyAttributes;
using LMirman.RewiredGlyphs;

namespace ObraNex.ENA4.UI
{
    /// <summary>
    /// Awake reads this component, and InitializeButton fills it with the row's name and
    /// description.
    /// </summary>
    [RequireComponent(typeof(OptionsSettingData))]
    public class ControlMapperButton : MonoBehaviour
    {
        [SerializeField, Required]
        private Button gamepadButton;
        [SerializeField, Required]
        private Button mouseButton;
        [SerializeField, Required]
        private Button keyboardButton;
        [SerializeField, Required]
        private Button removeOverrideButton;
        [SerializeField, Required]
        private Image gamepadOutput;
        [SerializeField, Required]
        private Image mouseOutput;
        [SerializeField, Required]
        private Image keyboardOutput;
        
        private Player player;
        private ControlMapper mapper;
        private InputAction inputAction;
        private ControlMapperActionMetadata.ActionData actionData;
        private UserInputMapPreferences.ElementTargetType targetType;
        private OptionsSettingData optionsSettingData;
        /// <summary>
        /// Translucent tint for glyphs that IsExplicit reports as not found in the device's own
        /// map.
        /// </summary>
        private static readonly Color InferredInputColor = new Color(1f, 1f, 1f, 0.1f);
        
        public Button MouseButton => mouseButton;

        /// <summary>
        /// InitializeButton relies on optionsSettingData, so Awake must have run first. Instantiate
        /// runs Awake immediately when the new instance is active.
        /// </summary>
        private void Awake()
        {
            optionsSettingData = GetComponent<OptionsSettingData>();
            
            player = ReInput.players.GetPlayer(0);
        }

        private void OnEnable()
        {
            UpdateOutput();
        }

        /// <summary>
        /// Called on enable, on init and by ControlMapper refreshes. The keyboard glyph is never
        /// tinted, unlike the gamepad and mouse glyphs.
        /// </summary>
        public void UpdateOutput()
        {
            if (inputAction == null)
            {
                return;
            }
            
            gamepadButton.interactable = player.controllers.joystickCount > 0;
            mouseButton.interactable = player.controllers.hasMouse;
            // Keyboard remapping is disabled for full-axis rows, matching the mapper's refusal of
            // buttons on full-axis targets.
            keyboardButton.interactable = player.controllers.hasKeyboard && targetType != UserInputMapPreferences.ElementTargetType.FullAxis;
            removeOverrideButton.interactable = HasOverride();
            
            bool isFullAxis = targetType == UserInputMapPreferences.ElementTargetType.FullAxis;
            // Only NegativeSplit asks for the negative pole; Button, FullAxis and PositiveSplit
            // all use Positive.
            Pole pole = targetType == UserInputMapPreferences.ElementTargetType.NegativeSplit ? Pole.Negative : Pole.Positive;
            
            Glyph joystickGlyph = InputGlyphs.GetGlyph(player, ControllerType.Joystick, inputAction.id, pole, out AxisRange joystickRange, isFullAxis);
            gamepadOutput.enabled = joystickGlyph.IsInputGlyph;
            gamepadOutput.color = IsExplicit(ControllerType.Joystick) ? Color.white : InferredInputColor;
            gamepadOutput.sprite = joystickGlyph.GetSprite(joystickRange);
            
            Glyph mouseGlyph = InputGlyphs.GetGlyph(player, ControllerType.Mouse, inputAction.id, pole, out AxisRange mouseRange, isFullAxis);
            mouseOutput.enabled = mouseGlyph.IsInputGlyph;
            mouseOutput.color = IsExplicit(ControllerType.Mouse) ? Color.white : InferredInputColor;
            mouseOutput.sprite = mouseGlyph.GetSprite(mouseRange);
            
            Glyph keyboardGlyph = InputGlyphs.GetGlyph(player, ControllerType.Keyboard, inputAction.id, pole, out AxisRange keyboardRange, isFullAxis);
            keyboardOutput.enabled = keyboardGlyph.IsInputGlyph;
            keyboardOutput.sprite = keyboardGlyph.GetSprite(keyboardRange);

            // Button and FullAxis rows always count as explicit. For split rows, it searches map
            // 0, layout 0 of the mouse or first joystick for an element with this action and the
            // same target type. A missing device or map counts as explicit.
            bool IsExplicit(ControllerType controllerType)
            {
                if (targetType == UserInputMapPreferences.ElementTargetType.Button || targetType == UserInputMapPreferences.ElementTargetType.FullAxis)
                {
                    return true;
                }

                switch (controllerType)
                {
                    case ControllerType.Mouse:
                        if (player.controllers.hasMouse)
                        {
                            return player.controllers.maps.GetMap(
                                player.controllers.Mouse,
                                0,
                                0
                            )?.AllMaps.Any(HasMatch) ?? true;
                        }
                        break;
                    case ControllerType.Joystick:
                        if (player.controllers.GetJoystick() != null)
                        {
                            return player.controllers.maps.GetMap(
                                player.controllers.GetJoystick(),
                                0,
                                0
                            )?.AllMaps.Any(HasMatch) ?? true;
                        }
                        break;
                }

                return true;
                
                bool HasMatch(ActionElementMap elementMap)
                {
                    return elementMap.actionId == inputAction.id && UserInputMapPreferences.GetElementTarget(elementMap, inputAction) == targetType;
                }
            }
        }
        
        /// <summary>
        /// True when any of the keyboard, mouse or joystick sets holds an override for this action
        /// and target.
        /// </summary>
        private bool HasOverride()
        {
            UserInputMapPreferences inputMap = Preferences.Current.inputMap;
            return inputMap.GetSet(ControllerType.Keyboard).HasOverride(inputAction, targetType) ||
                   inputMap.GetSet(ControllerType.Mouse).HasOverride(inputAction, targetType) ||
                   inputMap.GetSet(ControllerType.Joystick).HasOverride(inputAction, targetType);
        }

        /// <summary>
        /// Must be called once after instantiation; the name and description depend on the target
        /// and metadata set here.
        /// </summary>
        public void InitializeButton(ControlMapper controlMapper, InputAction action, ControlMapperActionMetadata.ActionData data, UserInputMapPreferences.ElementTargetType target)
        {
            mapper = controlMapper;
            inputAction = action;
            actionData = data;
            targetType = target;
            
            optionsSettingData.SetOptionsMenu(controlMapper.OptionsMenu);
            optionsSettingData.SetInformation(GetName(), GetDescription());

            UpdateOutput();
        }

        private string GetName()
        {
            return targetType switch
            {
                UserInputMapPreferences.ElementTargetType.Button => inputAction.descriptiveName,
                UserInputMapPreferences.ElementTargetType.FullAxis => inputAction.descriptiveName,
                UserInputMapPreferences.ElementTargetType.PositiveSplit => inputAction.positiveDescriptiveName,
                UserInputMapPreferences.ElementTargetType.NegativeSplit => inputAction.negativeDescriptiveName,
                _ => throw new ArgumentOutOfRangeException()
            };
        }
        
        /// <summary>
        /// Used only for descriptions. Button maps to Full, so a button row shows the metadata's
        /// main description.
        /// </summary>
        private AxisRange TargetToAxis()
        {
            return targetType switch
            {
                UserInputMapPreferences.ElementTargetType.Button => AxisRange.Full,
                UserInputMapPreferences.ElementTargetType.FullAxis => AxisRange.Full,
                UserInputMapPreferences.ElementTargetType.PositiveSplit => AxisRange.Positive,
                UserInputMapPreferences.ElementTargetType.NegativeSplit => AxisRange.Negative,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        /// Range passed to the mapper. Unlike TargetToAxis, a Button row yields Positive here.
        /// </summary>
        private AxisRange GetActionRange()
        {
            if (targetType == UserInputMapPreferences.ElementTargetType.FullAxis)
            {
                return AxisRange.Full;
            }

            return targetType == UserInputMapPreferences.ElementTargetType.NegativeSplit ? AxisRange.Negative : AxisRange.Positive;
        }
        
        /// <summary>
        /// Without metadata, it builds a generic prompt from the row name.
        /// </summary>
        private string GetDescription()
        {
            if (actionData == null)
            {
                return "Изменить управление для \"" + GetName() + "\"";
            }

            return actionData.GetDescription(TargetToAxis());
        }
        
        /// <summary>
        /// GetJoystick can return null with no gamepad connected, but the gamepad button is only
        /// interactable when joystickCount is above zero.
        /// </summary>
        public void StartGamepadOverride()
        {
            Controller joystick = player.controllers.GetJoystick();
            mapper.BeginMappingKey(inputAction.id, player.controllers.maps.GetMap(joystick, 0, 0), GetActionRange(), optionsSettingData.Name);
        }

        public void StartMouseOverride()
        {
            mapper.BeginMappingKey(inputAction.id, player.controllers.maps.GetMap(player.controllers.Mouse, 0, 0), GetActionRange(), optionsSettingData.Name);
        }
        
        public void StartKeyboardOverride()
        {
            mapper.BeginMappingKey(inputAction.id, player.controllers.maps.GetMap(player.controllers.Keyboard, 0, 0), GetActionRange(), optionsSettingData.Name);
        }

        /// <summary>
        /// Fires a ControlMaps update only when at least one set actually removed something.
        /// </summary>
        public void RemoveOverride()
        {
            bool hasRemovedKeys = false;
            // Using |= on bool does not short-circuit, so all three sets are cleared even after an
            // earlier one succeeds.
            hasRemovedKeys |= Preferences.Current.inputMap.GetSet(ControllerType.Keyboard).RemoveOverride(inputAction, targetType);
            hasRemovedKeys |= Preferences.Current.inputMap.GetSet(ControllerType.Mouse).RemoveOverride(inputAction, targetType);
            hasRemovedKeys |= Preferences.Current.inputMap.GetSet(ControllerType.Joystick).RemoveOverride(inputAction, targetType);
            if (hasRemovedKeys)
            {
                Preferences.FireUpdate(PreferenceCategory.ControlMaps);     
            }
        }
    }
}
