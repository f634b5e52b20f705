/*
 * Writes how long ago the save file was last synced into the attached TMP_Text, inserted into a
 * configurable Russian format string. The text is built once each time the component is enabled,
 * not refreshed while it stays visible.
 */
using TMPro;
using UnityEngine;

namespace ObraNex.ENA4.UI
{
    [RequireComponent(typeof(TMP_Text))]
    public class LastSaveTimeText : MonoBehaviour
    {
        [SerializeField, TextArea] private string format = "Последнее сохранение:\n{0}";
        
        private const string UnknownSaveTimeText = "Неизвестно";
        private const string RecentSaveTimeText = "Меньше минуты назад";
        private const string MinuteSaveTimeText = "1 минуту назад";

        private TMP_Text textMesh;

        private void Awake()
        {
            textMesh = GetComponent<TMP_Text>();
        }

        private void OnEnable()
        {
            textMesh.text = string.Format(format, GetLastSaveTime());
        }

        private static string GetLastSaveTime()
        {
            // Seconds since the last sync are divided by 60 and rounded. 29 s gives 0 and 90 s
            // gives 2.
            int minutesAgo = Mathf.RoundToInt((Time.realtimeSinceStartup - SaveFile.LastSyncEngineRealtime) / 60f);

            // A negative value means the recorded sync time is later than the current realtime.
            if (minutesAgo < 0)
            {
                return UnknownSaveTimeText;
            }

            if (minutesAgo == 0)
            {
                return RecentSaveTimeText;
            }

            if (minutesAgo == 1)
            {
                return MinuteSaveTimeText;
            }

            // Counts 2 to 4 use one plural ending, and 5 and above use another.
            if (minutesAgo < 5)
            {
                return minutesAgo + " минуты назад";
            }

            return minutesAgo + " минут назад";
        }
    }
}
