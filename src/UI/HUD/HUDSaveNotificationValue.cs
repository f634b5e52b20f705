/*
 * Holds a flag that is raised when the current save file is written and cleared when one is
 * loaded, for HUDSaveNotification to consume.
 */
namespace ObraNex.ENA4.UI.HUD {
    public static class HUDSaveNotificationValue {
        public static bool ShouldShowSaveAnimation { get; set; }

        /// <summary>
        /// Runs on first use of this class, so saves that happen before then are not seen.
        /// </summary>
        static HUDSaveNotificationValue() {
            SaveFile.CurrentFileSaved += SaveFileOnCurrentFileSaved;
            SaveFile.CurrentFileLoaded += SaveFileOnCurrentFileLoaded;
        }

        private static void SaveFileOnCurrentFileSaved() {
            ShouldShowSaveAnimation = true;
        }

        /// <summary>
        /// Clearing on load keeps a pending save signal from playing after a load.
        /// </summary>
        private static void SaveFileOnCurrentFileLoaded() {
            ShouldShowSaveAnimation = false;
        }
    }
}
