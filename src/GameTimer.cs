/*
 * A persistent Game Timer object is created automatically after the first scene loads. Its Update
 * and FixedUpdate add a frame and a physics step to the current save's timer, except in the main
 * menu or when no save is loaded.
 */
using ObraNex.ENA4.UI;
using UnityEngine;

namespace ObraNex.ENA4
{
    /// <summary>
    /// Component which increments the game timer.
    /// </summary>
    public class GameTimer : MonoBehaviour
    {
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void CreateTimer()
        {
            var gameTimerGo = new GameObject("Game Timer");
            DontDestroyOnLoad(gameTimerGo);
            gameTimerGo.AddComponent<GameTimer>();
        }

        private void Update()
        {
            if (MainMenu.InMainMenu || SaveFile.CurrentSave == null)
                return;
            
            SaveFile.CurrentSave.Timer.IncrementFrame();
        }
        
        private void FixedUpdate()
        {
            if (MainMenu.InMainMenu || SaveFile.CurrentSave == null)
                return;
            
            SaveFile.CurrentSave.Timer.IncrementPhysics();
        }

        public static float GetTotalGameTime()
        {
            if (SaveFile.HasData)
            {
                return (float)SaveFile.CurrentSave.Timer.GetTimeElapsed(SaveDataPlayerTimer.Category.ИгровоеВремя);
            }
            
            Debug.LogWarning("There was an attempt to get total game time, but there was no save file loaded.");
            // -1 tells callers that no save was loaded, alongside the logged warning.
            return -1;
        }
    }
}
