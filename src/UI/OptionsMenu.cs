/*
 * Runs the options screen. It tracks unsaved preference changes, shows save and revert actions
 * through the action emitter, and displays the focused setting's name and description in a preview
 * text. It also opens confirmation windows before resetting a tab. Any preference update marks
 * changes pending and shows the actions. Saving, reverting or unmarking clears them, and disabling
 * the menu writes pending changes to disk.
 */
using System;
using UnityEngine;
using LMirman.Utilities.UI;
using LMirman.RewiredGlyphs;

namespace ObraNex.ENA4.UI
{
    public class OptionsMenu : MonoBehaviour
    {
        [SerializeField]
        private ActionEmitter uiActionEmitter;
        [SerializeField]
        private TMPro.TMP_Text previewSettingTextMesh;
        
        /// <summary>
        /// Set by any PreferencesUpdated event while enabled. It is cleared on enable, save, revert
        /// and UnmarkPendingChanges.
        /// </summary>
        public bool HasPendingChanges { get; private set; }

        private ActionEmitter.ActionEvent saveChanges;
        private ActionEmitter.ActionEvent revertChanges;

        /// <summary>
        /// Both action events are built once and reused each time ShowOptionActions runs.
        /// OnOptionsChange clears the preview because no data is set yet.
        /// </summary>
        private void Awake()
        {
            saveChanges = new ActionEmitter.ActionEvent
            {
                name = "Сохранить изменения",
                onTrigger = new UnityEngine.Events.UnityEvent()
            };
            saveChanges.onTrigger.AddListener(SaveChanges);

            revertChanges = new ActionEmitter.ActionEvent
            {
                name = "Вернуть изменения",
                onTrigger = new UnityEngine.Events.UnityEvent()
            };
            revertChanges.onTrigger.AddListener(RevertChanges);
            
            OnOptionsChange();
        }

        /// <summary>
        /// Pending changes reset on every enable, so changes made while the menu was closed are not
        /// counted.
        /// </summary>
        private void OnEnable()
        {
            Preferences.PreferencesUpdated += PreferencesPreferencesUpdated;
            HasPendingChanges = false;
        }

        /// <summary>
        /// Writes to disk only when changes are pending, then removes the save and revert actions
        /// from the emitter.
        /// </summary>
        private void OnDisable()
        {
            if (HasPendingChanges)
            {
                Preferences.WriteToDisk();
            }
            
            Preferences.PreferencesUpdated -= PreferencesPreferencesUpdated;
            uiActionEmitter.ClearActions();
        }

        private void PreferencesPreferencesUpdated(PreferenceCategory category)
        {
            HasPendingChanges = true;
            
            ShowOptionActions();
        }

        /// <summary>
        /// Three preview slots; recentData holds whichever of hover or select was set last.
        /// </summary>
        private IOptionsData hoverData;
        private IOptionsData selectData;
        private IOptionsData recentData;
        public void SetHoverDataPreview(IOptionsData optionsData)
        {
            hoverData = optionsData;
            recentData = optionsData;
            OnOptionsChange();
        }

        public void SetSelectDataPreview(IOptionsData optionsData)
        {
            selectData = optionsData;
            recentData = optionsData;
            OnOptionsChange();
        }

        /// <summary>
        /// Matching by InstanceID means a late exit event from another setting leaves the current
        /// hover in place.
        /// </summary>
        public void RemoveHoverDataPreview(IOptionsData optionsData)
        {
            if (hoverData != null && hoverData.InstanceID == optionsData.InstanceID)
            {
                hoverData = null;
            }
            
            RemoveRecentDataPreview(optionsData);
        }

        public void RemoveSelectDataPreview(IOptionsData optionsData)
        {
            if (selectData != null && selectData.InstanceID == optionsData.InstanceID)
            {
                selectData = null;
            }
            
            RemoveRecentDataPreview(optionsData);
        }

        private void RemoveRecentDataPreview(IOptionsData optionsData)
        {
            if (recentData != null && recentData.InstanceID == optionsData.InstanceID)
            {
                recentData = null;
            }
            
            OnOptionsChange();
        }

        private void OnOptionsChange()
        {
            // Priority is most recent, then selected, then hovered. For example, hover A then
            // select B shows B. Deselecting B clears recent and select, so the preview returns to
            // A.
            IOptionsData data = recentData ?? selectData ?? hoverData;
            if (data != null)
            {
                previewSettingTextMesh.text = $"<size=120%><b>{data.Name}</b></size>\n{data.Description}";
            }
            else
            {
                previewSettingTextMesh.text = string.Empty;
            }
        }

        public void SaveChanges()
        {
            Preferences.WriteToDisk();
            HasPendingChanges = false;
            RemoveOptionActions();
        }

        /// <summary>
        /// Reloads preferences from disk, discarding unsaved changes.
        /// </summary>
        public void RevertChanges()
        {
            Preferences.LoadFromDisk();
            HasPendingChanges = false;
            RemoveOptionActions();
        }

        public void ShowOptionActions()
        {
            uiActionEmitter.SetAction(0, saveChanges);
            uiActionEmitter.SetAction(1, revertChanges);
        }

        private void RemoveOptionActions()
        {
            uiActionEmitter.ClearActions();
        }

        /// <summary>
        /// Clears the pending flag and actions without writing anything.
        /// </summary>
        public void UnmarkPendingChanges()
        {
            HasPendingChanges = false;
            RemoveOptionActions();
        }
        
        /// <summary>
        /// Each reset method only opens a confirmation; the matching Commit method runs on confirm,
        /// and cancel does nothing.
        /// </summary>
        public void ResetGameplayTab()
        {
            CreateRequest(CommitResetGameplayTab, "Сбросить настройки геймплея?", "Вы уверены, что хотите сбросить настройки геймплея до стандартных?");
        }
        
        public void ResetControlsTab()
        {
            CreateRequest(CommitResetControlsTab, "Сбросить настройки ввода?", "Вы уверены, что хотите сбросить настройки ввода до стандартных?");
        }

        public void ResetVideoTab()
        {
            CreateRequest(CommitResetVideoTab, "Сбросить настройки видео?", "Вы уверены, что хотите сбросить настройки видео до стандартных?");
        }
        
        public void ResetAudioTab()
        {
            CreateRequest(CommitResetAudioTab, "Сбросить настройки аудио?", "Вы уверены, что хотите сбросить настройки аудио до стандартных?");
        }
        
        public void ResetAccessibilityTab()
        {
            CreateRequest(CommitResetAccessibilityTab, "Сбросить специальные возможности?", "Вы уверены, что хотите сбросить настройки специальных возможностей до стандартных?");
        }
        
        /// <summary>
        /// Replaces one preference section with a fresh default instance and fires an update for
        /// it.
        /// </summary>
        private static void CommitResetGameplayTab()
        {
            Preferences.Current.player = new PlayerPreferences();
            Preferences.FireUpdate(PreferenceCategory.Gameplay);
        }
        
        private static void CommitResetControlsTab()
        {
            Preferences.Current.input = new UserInputPreferences();
            Preferences.FireUpdate(PreferenceCategory.Gameplay);
        }

        private static void CommitResetVideoTab()
        {
            Preferences.Current.video = new VideoPreferences();
            Preferences.FireUpdate(PreferenceCategory.Video);
        }
        
        private static void CommitResetAudioTab()
        {
            Preferences.Current.audio = new AudioPreferences();
            Preferences.FireUpdate(PreferenceCategory.Audio);
        }
        
        private static void CommitResetInputMapTab()
        {
            Preferences.Current.inputMap = new UserInputMapPreferences();
            Preferences.FireUpdate(PreferenceCategory.ControlMaps);
        }

        private static void CommitResetAccessibilityTab()
        {
            Preferences.Current.accessibility = new AccessibilityPreferences();
            Preferences.FireUpdate(PreferenceCategory.Everything);
        }

        /// <summary>
        /// Loads the window prefab from Resources at "UI/Confirmation Window" and places it on the
        /// nearest Canvas above this object.
        /// </summary>
        private void CreateRequest(Action action, string title, string description)
        {
            UIFunctions.CreateConfirmationWindow(
                new ENAConfirmationWindow.CustomRequest(action, 
                    () => { }, 
                    title, 
                    description,
                    "Сбросить",
                    "Отменить",
                    1f
                ),  
                Resources.Load<GameObject>("UI/Confirmation Window"),
                GetComponentInParent<Canvas>()
            );
        }
    }
}
