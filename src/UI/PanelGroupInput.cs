using LMirman.Utilities.UI;
using Rewired;
using UnityEngine;
using ActionID = RewiredConsts.ActionID;

namespace ObraNex.ENA4.UI
{
    public class PanelGroupInput : MonoBehaviour
    {
        private Player player;
        private PanelGroup panelGroup;
        private MainMenuPanelGroup mainMenuPanelGroup;

        private void Start()
        {
            player = ReInput.players.GetPlayer(0);
            panelGroup = GetComponent<PanelGroup>();
            mainMenuPanelGroup = GetComponent<MainMenuPanelGroup>();
        }

        private void Update()
        {
            // UICancel is the back action; ignored while a UI field has focus so typing is not
            // treated as navigation back.
            if (player.GetButtonDown(ActionID.UICancel) && !UIFunctions.IsFocused)
            {   
                // Both groups are called if present; either component may be absent.
                if (panelGroup != null)
                {
                    panelGroup.Return();
                }

                if (mainMenuPanelGroup != null)
                {
                    mainMenuPanelGroup.Return();
                }
            }
        }
    }
}
