/*
 * Offers two destructive resets, each behind a confirmation window. One restores preferences to
 * defaults and resets the surrounding options menu; the other calls
 * ENAApplication.ResetAllUserDataAndQuit. Both load the same window prefab from Resources, parent
 * it to the nearest canvas and pass an empty cancel callback.
 */
using UnityEngine;
using LMirman.Utilities.UI;

namespace ObraNex.ENA4.UI
{
    public class OptionsResetTab : MonoBehaviour
    {
        #region Public Methods

        public void RequestSettingsReset()
        {
            UIFunctions.CreateConfirmationWindow(
                new ENAConfirmationWindow.CustomRequest(CommitSettingsReset, () => { }, "Сбросить все настройки?",
                    "Вы уверены, что хотите сбросить все настройки до стандартных?\n\n<i><color=yellow>Это действие необратимо!</color></i>",
                    "Сбросить", "Отменить", 3.0f), Resources.Load<GameObject>("UI/Confirmation Window"),
                GetComponentInParent<Canvas>());
        }

        #endregion

        #region Private Methods

        private void CommitSettingsReset()
        {
            Preferences.ResetToDefaults();

            OptionsMenu optionsMenu = GetComponentInParent<OptionsMenu>();
            // The menu is optional; without one only the preferences are reset.
            if (optionsMenu != null)
            {
                // Defaults replace any unsaved edits, so the pending flag is cleared and the tab
                // group returns to its first tab.
                optionsMenu.UnmarkPendingChanges();

                if (optionsMenu.TryGetComponent(out OptionsTabGroup tabGroup))
                {
                    tabGroup.SetActiveItem(0);
                }
            }
        }

        public void RequestHardReset()
        {
            UIFunctions.CreateConfirmationWindow(
                new ENAConfirmationWindow.CustomRequest(ENAApplication.ResetAllUserDataAndQuit, () => { },
                    "<color=red>Сбросить <u>ВСЁ</u>?</color>",
                    "Вы уверены, что хотите сбросить <i>ВСЁ</i>? Это сбросит все сохранения, настройки, коллекционные предметы и другую сохранённую информацию.\n\n<i><color=red>Это действие необратимо!</color></i>\n<color=yellow>Приложение закроется после сброса настроек</color>",
                    "Сбросить", "Отменить", 15.0f), Resources.Load<GameObject>("UI/Confirmation Window"),
                GetComponentInParent<Canvas>());
        }

        #endregion
    }
}
