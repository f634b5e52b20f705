/*
 * Main menu controller. A static flag follows whether the menu component is enabled. Picking a
 * save slot runs a coroutine that holds UI focus, waits, transitions the panel group to the "null"
 * panel, and waits for that transition to end. It then loads the save and continues the game, and
 * a guard flag blocks overlapping requests. Quitting goes through a confirmation window built from
 * a Resources prefab.
 */
using System;
using System.Collections;
using LMirman.Utilities.UI;
using UnityEngine;

namespace ObraNex.ENA4.UI
{
    [RequireComponent(typeof(MainMenuPanelGroup))]
    public class MainMenu : MonoBehaviour
    {
        private MainMenuPanelGroup panelGroup;
        public static bool InMainMenu { get; private set; }
        private void Awake()
        {
            panelGroup = GetComponent<MainMenuPanelGroup>();
        }

        private void OnEnable()
        {
            InMainMenu = true;
        }

        private void OnDisable()
        {
            InMainMenu = false;

        }

        private bool isSelectingSave = false;
        
        /// <summary>
        /// While a selection is still running, further calls are ignored, so repeated clicks start
        /// only one coroutine.
        /// </summary>
        public void TransitionThenContinueSave(int index)
        {
            if (!isSelectingSave)
            {
                StartCoroutine(TransitionThenPickSave(index));
            }
        }
        private IEnumerator TransitionThenPickSave(int index)
        {
            // The finally block releases focus and the guard even if loading or continuing throws.
            try
            {
                isSelectingSave = true;
                UIFunctions.AddFocus(this);
                yield return new WaitForSeconds(1.5f);
                panelGroup.TransitionToPanel("null");
                yield return null;
                // Polls once per frame until TransitionTarget clears or about 10 seconds of frame
                // time pass, so a stalled transition cannot hold up loading indefinitely.
                for (float timer = Time.deltaTime; timer < 10f && panelGroup.TransitionTarget != null; timer += Time.deltaTime)
                {
                    yield return null;
                }

                yield return new WaitForSeconds(0.5f);
                SaveFile.LoadSave(index);
                ContinueGame();
            }
            finally
            {
                UIFunctions.RemoveFocus(this);
                isSelectingSave = false;
            }
        }

        private void ContinueGame()
        {
            // Falls back to the slot recorded in the meta save when nothing is loaded yet.
            if (!SaveFile.HasData)
            {
                SaveFile.LoadSave(MetaSaveFile.Current.SaveIndex);
            }
            SaveFile.CurrentSave.ContinueGame();
            // Snaps to the "null" panel, compared without regard to case, only if it is not
            // already current.
            if (!panelGroup.CurrentItem.Key.Equals("null", StringComparison.OrdinalIgnoreCase))
            {
                panelGroup.SetPanelImmediately("null");
            }
        }

        public void RequestCloseGame()
        {
            UIFunctions.CreateConfirmationWindow(new ENAConfirmationWindow.CustomRequest(ENAApplication.CloseGame, ()=>{}, "Выйти из игры?", "Вы уверены, что хотите выйти?", "Выйти", "Назад"),
                Resources.Load<GameObject>("UI/Confirmation Window"), GetComponentInParent<Canvas>());
        }
    }
}
