/*
 * Stores video settings as JSON-serialized private fields behind read-only properties and setter
 * methods, and applies some of them to Unity. EstablishResolution swaps in the main display's size
 * when native resolution is on, then sets the resolution and window mode; EstablishQuality applies
 * vertical sync and the frame-rate cap. Both log any exception instead of letting it propagate.
 * The name arrays and the MSAA index conversions support index-based option lists.
 */
using System;
using JetBrains.Annotations;
using LMirman.Utilities;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace ObraNex.ENA4
{
    public class VideoPreferences
    {
        public enum ShadowQuality
        {
            // Why only support shadow quality options?
            // Shadow distance is a sort of LoS indicator, so if distance shrinks/expands, shadows might not
            // look appropriate unless you also handled additional mechanics.
            
            Low,
            Medium,
            High
        }

        /// <summary>
        /// Order matches GetIndexByAntiAliasing, e.g. MsaaQuality._4x maps to index 2, "MSAA 4x".
        /// </summary>
        public static readonly string[] AntiAliasingLevelNames = new[]
        {
            "Disabled",
            "MSAA 2x",
            "MSAA 4x",
            "MSAA 8x",
        };
        
        public static readonly string[] QualityLevelNames = new[]
        {
            "Low",
            "Medium",
            "High",
        };

        public static readonly string[] WindowModeNames = new[]
        {
            "Оконный",
            "Полноэкранный",
        };
        
        [JsonProperty] private bool fullscreen = true;
        [JsonProperty] private bool useNativeResolution = true;
        [JsonProperty] private int resolutionWidth = 1920;
        [JsonProperty] private int resolutionHeight = 1080;
        [JsonProperty] private ClampedField<float> renderScale = new ClampedField<float>(1, 0.25f, 2);
        [JsonProperty] private ClampedField<float> gamma = new ClampedField<float>(0, -0.15f, 0.3f);
        [JsonProperty] private ClampedField<int> qualityLevel = new ClampedField<int>(2, 0, 2);
        [JsonProperty] private bool verticalSync = true;
        [JsonProperty] private ClampedField<int> frameRateLimit = new ClampedField<int>(120, 30, 360);
        /// <summary>
        /// No initializer, so this starts at the default value of VideoClipQuality.
        /// </summary>
        [JsonProperty] private VideoClipQuality videoClipQuality;
        /// <summary>
        /// The default _2x maps to index 1 ("MSAA 2x") through GetIndexByAntiAliasing.
        /// </summary>
        [JsonProperty] private MsaaQuality antiAliasing = MsaaQuality._2x;
        [JsonProperty] private ShadowQuality shadowQuality = ShadowQuality.High;

        [JsonIgnore] public bool UseFullscreen => fullscreen;
        [JsonIgnore] public bool UseNativeResolution => useNativeResolution;
        [JsonIgnore] public Vector2Int Resolution => new Vector2Int(resolutionWidth, resolutionHeight);
        [JsonIgnore] public ClampedField<float> RenderScale => renderScale;
        [JsonIgnore] public ClampedField<float> Gamma => gamma;
        [JsonIgnore] public ClampedField<int> QualityLevel => qualityLevel;
        [JsonIgnore] public bool VerticalSync => verticalSync;
        [JsonIgnore] public ClampedField<int> FrameRateLimit => frameRateLimit;
        [JsonIgnore] public VideoClipQuality VideoClipQuality => videoClipQuality;
        [JsonIgnore] public MsaaQuality AntiAliasing => antiAliasing;
        [JsonIgnore] public ShadowQuality ShadowQualityValue => shadowQuality;

        /// <summary>
        /// With native resolution on, the stored width and height are overwritten by the display
        /// size before use, so any custom size saved earlier is lost.
        /// </summary>
        public void EstablishResolution()
        {
            try
            {
                // Establish resolution and fullscreen settings
                if (useNativeResolution)
                {
                    SetResolutionPreferenceToNative();
                }
            
                // Fullscreen uses FullScreenWindow rather than exclusive fullscreen; false gives a
                // plain window.
                FullScreenMode fullScreenMode = fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
                Screen.SetResolution(resolutionWidth, resolutionHeight, fullScreenMode);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void EstablishQuality()
        {
            try
            {
                // With vSyncCount at 1, Unity ignores targetFrameRate on most platforms, so the
                // frame-rate limit only takes effect with vertical sync off.
                QualitySettings.vSyncCount = verticalSync ? 1 : 0;
                Application.targetFrameRate = (int)(ClampedValue<int>)frameRateLimit;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void SetResolutionPreferenceToNative()
        {
            // The size comes from the display that hosts the main window, not necessarily the
            // primary display.
            DisplayInfo mainWindowDisplayInfo = Screen.mainWindowDisplayInfo;
            SetResolution(mainWindowDisplayInfo.width, mainWindowDisplayInfo.height);
        }
        
        public void SetResolution(int width, int height)
        {
            // Negative input clamps to 0, e.g. SetResolution(-5, 720) stores 0 by 720; nothing
            // reaches the screen until EstablishResolution runs.
            resolutionWidth = Mathf.Max(width, 0);
            resolutionHeight = Mathf.Max(height, 0);
        }

        public void SetUseFullscreen(bool value)
        {
            // Only stores the flag; EstablishResolution turns it into a screen mode.
            fullscreen = value;
        }

        public void SetUseNativeResolution(bool value)
        {
            useNativeResolution = value;

            // Turning this on copies the native size into the stored resolution at once; turning
            // it off keeps that size as the custom resolution.
            if (value)
            {
                SetResolutionPreferenceToNative();
            }
        }
        
        public void SetVideoClipQuality(VideoClipQuality value)
        {
            videoClipQuality = value;
        }
        
        /// <summary>
        /// The JetBrains attribute tells code analysis not to flag the method as unused, since its
        /// use isn't visible as a direct call.
        /// </summary>
        [UsedImplicitly]
        public void SetAntiAliasingValue(MsaaQuality value)
        {
            antiAliasing = value;
        }

        [UsedImplicitly]
        public void SetShadowQualityValue(ShadowQuality value)
        {
            shadowQuality = value;
        }

        [UsedImplicitly]
        public void SetUseVerticalSync(bool value)
        {
            verticalSync = value;
        }
        

        /// <summary>
        /// Returns the position in AntiAliasingLevelNames; any unlisted value falls back to 0, the
        /// "Disabled" entry.
        /// </summary>
        public static int GetIndexByAntiAliasing(MsaaQuality quality)
        {
            switch (quality)
            {
                // Disabled
                case MsaaQuality.Disabled:
                    return 0;
                
                // MSAA 2x
                case MsaaQuality._2x:
                    return 1;
                
                // MSAA 4x
                case MsaaQuality._4x:
                    return 2;
                
                // MSAA 8x
                case MsaaQuality._8x:
                    return 3;

                default:
                    return 0;
            }
        }

        /// <summary>
        /// Inverse of GetIndexByAntiAliasing; an index outside 0 to 3, such as -1 or 4, yields
        /// Disabled, so each listed quality survives a round trip unchanged.
        /// </summary>
        public static MsaaQuality GetAntiAliasingByIndex(int index)
        {
            switch (index)
            {
                case 0:
                    return MsaaQuality.Disabled;
                case 1:
                    return MsaaQuality._2x;
                case 2:
                    return MsaaQuality._4x;
                case 3:
                    return MsaaQuality._8x;  

                default:
                    return MsaaQuality.Disabled;
            }
        }
    }
}
