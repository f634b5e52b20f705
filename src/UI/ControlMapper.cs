/*
 * Builds a scrollable list of remap rows for every user-assignable Rewired action, and uses
 * Rewired's InputMapper to capture a new binding when a row asks for one. Awake indexes the
 * metadata asset by action id and configures the mapper. It then generates category headers and
 * ControlMapperButton rows, and each row calls back into BeginMappingKey. While a capture runs,
 * player 0's UI maps are disabled and an overlay shows the controller, the action and a countdown.
 * Each captured element is stored as an override in the current preferences, and row glyphs
 * refresh when glyphs are rebuilt or control-map preferences change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NaughtyAttributes;
using Rewired;
using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.EventSystems;
using LMirman.RewiredGlyphs;
using LMirman.Utilities;
using RectTransform = UnityEngine.RectTransform;
using LMirman.Utilities.UI;
using TMPro;

namespace ObraNex.ENA4.UI
{
    /// <summary>
    /// AutoScroll is required because Awake fetches it from this same object with GetComponent.
    /// </summary>
    [RequireComponent(typeof(AutoScroll))]
    public class ControlMapper : MonoBehaviour
    {
        [Header("Core")]
        [SerializeField, Required]
        private OptionsMenu optionsMenu;
        [SerializeField, Required]
        private ControlMapperActionMetadata actionMetadata;
        
        [Header("Generation")]
        [SerializeField]
        private RectTransform remapButtonsParent;
        [SerializeField]
        private GameObject remapButtonTemplate;
        [SerializeField]
        private GameObject remapLabelTemplate;
        
        [Header("Remap Overlay")]
        [SerializeField, Required]
        private GameObject overlayObject;
        [SerializeField, Required]
        private TMP_Text headerText;
        [SerializeField, Required]
        private TMP_Text actionNameText;
        [SerializeField, Required]
        private UnityEngine.UI.Image timerFillImage;

        /// <summary>
        /// Rows created by BuildList, in creation order. OnEnable reads element 0, so at least one
        /// row must have been built before the component is enabled.
        /// </summary>
        private readonly List<ControlMapperButton> mapperButtons = new List<ControlMapperButton>(32);
        /// <summary>
        /// Maps an action id to its position in the metadata asset and is used as the sort key in
        /// BuildList. Actions absent from the asset get int.MaxValue and sort after all listed
        /// ones.
        /// </summary>
        private readonly Dictionary<int, int> actionOrderInList = new Dictionary<int, int>();
        /// <summary>
        /// Maps an action id to its metadata entry. Dictionary.Add throws in Awake if the asset
        /// lists the same action id twice.
        /// </summary>
        private readonly Dictionary<int, ControlMapperActionMetadata.ActionData> actionDataLookup = new Dictionary<int, ControlMapperActionMetadata.ActionData>();
        /// <summary>
        /// Unscaled time of the last mapper start or stop. BeginMappingKey ignores requests that
        /// arrive within 0.2 s of it.
        /// </summary>
        private float lastStateChangeTime;
        /// <summary>
        /// Set by BeginMappingKey and read by the started handler to fill the overlay text; the
        /// same holds for controllerName.
        /// </summary>
        private string actionName;
        private string controllerName;
        
        private InputMapper inputMapper;
        private AutoScroll autoScroll;

        /// <summary>
        /// Seconds the mapper waits for input, and the divisor for the timer fill; for example, 1.5
        /// s remaining gives a fill of 0.5.
        /// </summary>
        private const float RemapTimeout = 3f;

        public OptionsMenu OptionsMenu => optionsMenu;

        /// <summary>
        /// Both dictionaries must be filled before BuildList, because sorting and GetActionData
        /// read them.
        /// </summary>
        private void Awake()
        {
            for (int i = 0; i < actionMetadata.Data.Count; i++)
            {
                ControlMapperActionMetadata.ActionData data = actionMetadata.Data[i];
                actionOrderInList.Add(data.ActionId, i);
                actionDataLookup.Add(data.ActionId, data);
            }

            autoScroll = GetComponent<AutoScroll>();
            autoScroll.SetDirty(5);
            
            // Mouse X/Y movement is ignored as a candidate input. Keyboard keys combined with
            // modifiers are refused, but a lone modifier held for 0.001 s can become a primary
            // binding. Buttons are refused for full-axis targets, and every candidate also passes
            // through GetIsElementAllowed.
            inputMapper = new InputMapper
            {
                options =
                {
                    timeout = RemapTimeout,
                    ignoreMouseXAxis = true,
                    ignoreMouseYAxis = true,
                    allowKeyboardKeysWithModifiers = false,
                    allowKeyboardModifierKeyAsPrimary = true,
                    holdDurationToMapKeyboardModifierKeyAsPrimary = 0.001f,
                    allowButtonsOnFullAxisAssignment = false,
                    isElementAllowedCallback = GetIsElementAllowed
                }
            };
            inputMapper.InputMappedEvent += InputMapperOnInputMappedEvent;
            inputMapper.StartedEvent += InputMapperOnStartedEvent;
            inputMapper.StoppedEvent += InputMapperOnStoppedEvent;

            BuildList();
        }

        /// <summary>
        /// Rejects only the keyboard Escape key; every other polled element is accepted.
        /// </summary>
        private static bool GetIsElementAllowed(ControllerPollingInfo info)
        {
            // Disallow if trying to assign escape
            if (info.controllerType == ControllerType.Keyboard && info.keyboardKey == KeyCode.Escape)
            {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Disables the UI maps so the input being captured does not also drive menu navigation.
        /// The timer is reset to full, and the start time feeds the 0.2 s cooldown.
        /// </summary>
        private void InputMapperOnStartedEvent(InputMapper.StartedEventData eventData)
        {
            SetUIMapSate(false);
            overlayObject.SetActive(true);
            headerText.text = $"Изменить управление для <color=yellow>{controllerName}</color>:";
            actionNameText.text = actionName;
            timerFillImage.fillAmount = 1f;
            lastStateChangeTime = Time.unscaledTime;
        }

        /// <summary>
        /// Restores UI navigation and hides the overlay. Recording the time here also makes
        /// BeginMappingKey ignore requests for 0.2 s after a capture ends.
        /// </summary>
        private void InputMapperOnStoppedEvent(InputMapper.StoppedEventData eventData)
        {
            SetUIMapSate(true);
            overlayObject.SetActive(false);
            lastStateChangeTime = Time.unscaledTime;
        }

        /// <summary>
        /// Selects the first row's mouse button so that keyboard or gamepad focus starts inside the
        /// list.
        /// </summary>
        private void OnEnable()
        {
            InputGlyphs.RebuildGlyphs += RefreshAllButtons;
            Preferences.LatePreferencesUpdated += PreferencesOnPreferencesUpdated;
            overlayObject.SetActive(false);

            EventSystem.current.SetSelectedGameObject(mapperButtons[0].MouseButton.gameObject);
        }

        /// <summary>
        /// SetUIMapSate(true) is called directly, not only through the stopped event, so UI maps
        /// are re-enabled when the menu closes in the middle of a capture.
        /// </summary>
        private void OnDisable()
        {
            InputGlyphs.RebuildGlyphs -= RefreshAllButtons;
            Preferences.LatePreferencesUpdated -= PreferencesOnPreferencesUpdated;
            inputMapper.Stop();
            SetUIMapSate(true);
        }
        
        private void Update()
        {
            // Runs every frame, even when idle; for example, 0.75 s remaining gives a fill of
            // 0.25.
            timerFillImage.fillAmount = inputMapper.timeRemaining / RemapTimeout;
        }

        private void PreferencesOnPreferencesUpdated(PreferenceCategory category)
        {
            // HasFlag matches any update whose flags include ControlMaps, including combined
            // categories.
            if (category.HasFlag(PreferenceCategory.ControlMaps))
            {
                RefreshAllButtons();
            }
        }

        private void RefreshAllButtons()
        {
            foreach (ControlMapperButton mapperButton in mapperButtons)
            {
                mapperButton.UpdateOutput();
            }
        }

        /// <summary>
        /// Skips categories that are not assignable or have no assignable action, so no header
        /// appears without rows under it. Button actions get one row each. Every other action type
        /// gets three rows: full axis, positive split and negative split.
        /// </summary>
        private void BuildList()
        {
            foreach (InputCategory inputCategory in ReInput.mapping.UserAssignableActionCategories)
            {
                if (!inputCategory.userAssignable)
                {
                    continue;
                }

                bool hasUserAssignableActions = ReInput.mapping.ActionsInCategory(inputCategory.id)
                    .Any(action => action.userAssignable);
                
                if (!hasUserAssignableActions)
                {
                    continue;
                }
                
                CreateHeader(remapLabelTemplate, inputCategory.descriptiveName, $"Remap controls for \"{inputCategory.descriptiveName}\"");

                // OrderBy is a stable sort, so actions missing from the metadata keep Rewired's
                // category order among themselves at the end.
                IOrderedEnumerable<InputAction> orderedActions = ReInput.mapping.ActionsInCategory(inputCategory.id)
                    .OrderBy(action =>
                        actionOrderInList.GetValueOrDefault(action.id, int.MaxValue));
                
                foreach (InputAction action in orderedActions)
                {
                    if (!action.userAssignable)
                    {
                        continue;
                    }
                    
                    if (action.type == InputActionType.Button)
                    {
                        CreateButton(remapButtonTemplate, action, UserInputMapPreferences.ElementTargetType.Button);
                    }
                    else
                    {
                        CreateButton(remapButtonTemplate, action, UserInputMapPreferences.ElementTargetType.FullAxis);
                        CreateButton(remapButtonTemplate, action, UserInputMapPreferences.ElementTargetType.PositiveSplit);
                        CreateButton(remapButtonTemplate, action, UserInputMapPreferences.ElementTargetType.NegativeSplit);
                    }
                }
            }
            
            // Labels without an OptionsSettingData are still instantiated but left unfilled.
            void CreateHeader(GameObject template, string settingName, string settingDescription)
            {
                GameObject newObject = Instantiate(template, remapButtonsParent);
                OptionsSettingData settingData = newObject.GetComponentInChildren<OptionsSettingData>();
                if (settingData)
                {
                    settingData.SetOptionsMenu(optionsMenu);
                    settingData.SetInformation(settingName, settingDescription);
                }
            }

            // Instances without a ControlMapperButton stay in the hierarchy but are not tracked,
            // so RefreshAllButtons never updates them.
            void CreateButton(GameObject template, InputAction action, UserInputMapPreferences.ElementTargetType targetType)
            {
                GameObject newObject = Instantiate(template, remapButtonsParent);
                ControlMapperButton mapperButton = newObject.GetComponentInChildren<ControlMapperButton>();
                if (mapperButton)
                {
                    mapperButton.InitializeButton(this, action, GetActionData(action.id), targetType);
                    mapperButtons.Add(mapperButton);
                }
            }
        }

        /// <summary>
        /// Returns null for actions that have no metadata entry; the row then falls back to a
        /// generated description.
        /// </summary>
        private ControlMapperActionMetadata.ActionData GetActionData(int actionId)
        {
            return actionDataLookup.GetValueOrDefault(actionId);
        }
        
        /// <summary>
        /// Called by the row buttons. Requests are dropped while the mapper is not idle or within
        /// 0.2 s of its last start or stop. The names are stored before Start so the started
        /// handler can show them.
        /// </summary>
        public void BeginMappingKey(int actionId, ControllerMap controllerMap, AxisRange actionRange, string actionDisplayName)
        {
            if (inputMapper.status != InputMapper.Status.Idle)
            {
                return;
            }
            
            if (Mathf.Abs(Time.unscaledTime - lastStateChangeTime) < 0.2f)
            {
                return;
            }
            
            controllerName = GetControllerName(controllerMap.controllerType);
            actionName = actionDisplayName;
            
            InputMapper.Context context = new InputMapper.Context
            {
                actionId = actionId,
                controllerMap = controllerMap,
                actionRange = actionRange
            };

            inputMapper.Start(context);
        }
        
        /// <summary>
        /// Throws for any controller type other than the four handled.
        /// </summary>
        private static string GetControllerName(ControllerType controllerType)
        {
            return controllerType switch
            {
                ControllerType.Keyboard => "Клавиатуры",
                ControllerType.Mouse => "Мыши",
                ControllerType.Joystick => "Геймпада",
                ControllerType.Custom => "Особого устройства",
                _ => throw new ArgumentOutOfRangeException(nameof(controllerType), controllerType, null)
            };
        }

        /// <summary>
        /// Records the captured element as an override in the preference set that matches the
        /// mapped controller's type.
        /// </summary>
        private static void InputMapperOnInputMappedEvent(InputMapper.InputMappedEventData eventData)
        {
            ActionElementMap actionElementMap = eventData.actionElementMap;

            ControllerType controllerType = eventData.actionElementMap.controllerMap.controllerType;

            Preferences.Current.inputMap.GetSet(controllerType)
                .CreateOverride(actionElementMap);
        }

        /// <summary>
        /// Enables or disables every map in the "UI" category for player 0. It does nothing before
        /// Rewired is ready.
        /// </summary>
        private static void SetUIMapSate(bool value)
        {
            if (ReInput.isReady)
            {
                ReInput.players.GetPlayer(0).controllers.maps.SetMapsEnabled(value, "UI");
            }
        }
    }
}
