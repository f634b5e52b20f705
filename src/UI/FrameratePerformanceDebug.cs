/*
 * Shows a frame-time overlay on the attached TMP_Text when the player's showFPS preference is on.
 * Update counts frames and tracks the shortest and longest frame within each whole second of
 * unscaled time, then writes a summary at the first frame of the next second. The preference is
 * read in Start and again on every preferences update, whatever the category.
 */
using UnityEngine;
using TMPro;

namespace ObraNex.ENA4.UI
{
    public class FrameratePerformanceDebug : MonoBehaviour
    {
        private bool debugActive = false;
        private int frameCount = 0;
        private float min = 0f;
        private float max = 0f;
        
        private TMP_Text textMesh;
        /// <summary>
        /// The last whole unscaled second for which a summary was written.
        /// </summary>
        private int workingSecond;

        private void Awake()
        {
            textMesh = GetComponent<TMP_Text>();
        }
        
        void Start()
        {
            EvaluateVisibleState();
        }

        void Update()
        {
            if (debugActive == false)
                return;
            
            int currentSecond = Mathf.FloorToInt(Time.unscaledTime);
            
            // Runs once per second boundary. The frame that crosses the boundary is counted in the
            // new window, because the counters are reset before it is measured.
            if (currentSecond > workingSecond)
            {
                workingSecond = currentSecond;

                // Average frame time in milliseconds. For example, 50 frames gives 20 ms.
                float basis = 1000f / (float)frameCount;
                
                // The bracket shows min and max against the average. With 50 frames, a 16 ms
                // minimum and a 25 ms maximum, it reads [-4.0/+5.0].
                textMesh.text = string.Format("<alpha=#22>{0}<alpha=#ff>\n{1} FPS\n{2:F1}ms\n{3:F1}ms\n[{4:F1}/+{5:F1}]", Application.version, frameCount, min, max, min - basis, max - basis);
                frameCount = 0;
                max = 0f;
                // Starting min high lets the first Min call take that frame's time.
                min = 1000f;
            }

            max = Mathf.Max(max, Time.unscaledDeltaTime * 1000f);
            min = Mathf.Min(min, Time.unscaledDeltaTime * 1000f);
            frameCount++;
        }

        private void OnEnable()
        {
            Preferences.PreferencesUpdated += PreferencesOnPreferencesUpdated;
        }

        private void OnDisable()
        {
            Preferences.PreferencesUpdated -= PreferencesOnPreferencesUpdated;
        }

        private void PreferencesOnPreferencesUpdated(PreferenceCategory category)
        {
            EvaluateVisibleState();
        }

        private void EvaluateVisibleState()
        {
            bool active = Preferences.Current.player.showFPS;
            debugActive = active;
            textMesh.enabled = active;
        }
    }
}
