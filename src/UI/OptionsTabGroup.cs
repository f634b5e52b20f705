/*
 * After each tab change, brings up the options menu's actions if the menu still has pending
 * changes, so unsaved edits stay visible across tabs.
 */
using LMirman.Utilities.UI;
using UnityEngine;

namespace ObraNex.ENA4.UI
{
    public class OptionsTabGroup : TabGroup
    {
        [SerializeField] private OptionsMenu optionsMenu;
        public int CurrentPanelIndex => currentIndex;
        protected override void OnItemChanged(Tab item)
        {
            base.OnItemChanged(item);

            if (optionsMenu.HasPendingChanges)
            {
                optionsMenu.ShowOptionActions();
            }
        }
    }
}
