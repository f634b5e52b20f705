/*
 * Holds the player's input preferences as plain public fields with defaults: dynamic input-guide
 * display, tutorial guides shown, vibration set to КогдаКонтроллерЯвляетсяОсновным, and pausing on
 * controller disconnect or system overlay both on.
 */
using JetBrains.Annotations;
using LMirman.RewiredGlyphs;
using LMirman.Utilities;
using Newtonsoft.Json;
using Rewired;

namespace ObraNex.ENA4
{
    /// <summary>
    /// ALL preferences related to user input.
    /// </summary>
    public class UserInputPreferences
    {
        public InputGuide.DisplayContext inputGuideContext = InputGuide.DisplayContext.Dynamic;
        /// <summary>
        /// These two fields have no initializer, so they start at their types' default values.
        /// </summary>
        public HardwarePreference hardwarePreference;
        public SymbolPreference symbolPreference;
        public bool showTutorialInputGuides = true;
        
        public VibrationPreference vibrationPreference = VibrationPreference.КогдаКонтроллерЯвляетсяОсновным;
        
        public bool pauseOnControllerDisconnect = true;
        public bool pauseOnSystemOverlayOpen = true;
    }
}
