/*
 * Ties the game's restriction context and player 0's Rewired UI maps to whether the dev console is
 * open. While the console is active it sets a DevConsole restriction and disables the UI maps, and
 * it undoes both when the console closes or this object is disabled.
 */
namespace ObraNex.ENA4.UI
{
    using LMirman.VespaIO;
    using UnityEngine;
    using UnityEngine.SceneManagement;

    /// <summary>
    /// this object is a gameobject that exists whenever the dev console is
    /// visible. From there it reports itself and disables gamecontexts
    /// and input maps.
    /// </summary>
    public class DevConsoleContext : MonoBehaviour
    {
        /// <summary>
        /// True when the last post saw the console active, meaning this object has disabled the UI
        /// maps.
        /// </summary>
        private bool lastPostedState;

        private void OnEnable()
        {
            UpdateState(true);
            SceneManager.activeSceneChanged += SceneManagerOnActiveSceneChanged;
        }

        private void OnDisable()
        {
            GameContext.RemoveRestriction(this);
            SceneManager.activeSceneChanged -= SceneManagerOnActiveSceneChanged;
            // Maps are re-enabled only if this object disabled them and Rewired is still ready.
            if (lastPostedState && Rewired.ReInput.isReady)
            {
                Rewired.ReInput.players.GetPlayer(0).controllers.maps.SetMapsEnabled(true, "UI");
                lastPostedState = false;
            }
        }

        private void Update()
        {
            UpdateState();
        }

        private void SceneManagerOnActiveSceneChanged(Scene prev, Scene next)
        {
            // Reposted on every scene change whether or not the console state changed.
            UpdateState(true);
        }

        private void UpdateState(bool forceUpdate = false)
        {
            bool state = DevConsole.ConsoleActive;
            if (forceUpdate || state != lastPostedState)
            {
                lastPostedState = state;
                GameContext.SetRestriction(this, state ? GameContext.RestrictContext.DevConsole : GameContext.RestrictContext.None);
                Rewired.ReInput.players.GetPlayer(0).controllers.maps.SetMapsEnabled(!state, "UI");
            }
        }
    }
}
