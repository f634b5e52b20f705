/*
 * Console command that saves a PNG of the current camera colour texture at a chosen scale, either
 * as it is or passed through the ScreenEffects/InvertHighContrast shader, optionally with a random
 * overlay. The image is blitted into a new render texture and then read back into a Texture2D for
 * encoding.
 */
using System;
using LMirman.VespaIO;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Random = System.Random;

namespace ObraNex.ENA4.Rendering
{
    public static class ScreenCapture
    {
        private enum CaptureStyle
        {
            Raw, IHC_Raw, IHC_Overlay
        }
        
        private static readonly int CameraColorTextureID = Shader.PropertyToID("_CameraColorTexture");
        private static readonly int OverlayPowerID = Shader.PropertyToID("_OverlayPower");
        private static readonly int OverlayOffsetID = Shader.PropertyToID("_OverlayOffset");

        [VespaCommand("screen_capture", Name="Screen Capture", Description="Captures the Screen (int type, float scale [0-1])", Cheat = false, Hidden = false)]
        public static void CaptureScreen(int style = (int) CaptureStyle.IHC_Raw, float scale = 1f)
        {
            // Scale is clamped to 0-1 and applied to both sides; 1920x1080 at 0.5 gives 960x540.
            float clampedScale = Mathf.Clamp01(scale);
            
            Texture screenCameraTexture = Shader.GetGlobalTexture(CameraColorTextureID);
            Material invertHighContrast = new Material(Shader.Find("ScreenEffects/InvertHighContrast"));
            RenderTexture renderTexture = new RenderTexture((int) (screenCameraTexture.width * clampedScale), (int) (screenCameraTexture.height * clampedScale), 32);
            // The int maps to CaptureStyle as 0 Raw, 1 IHC_Raw and 2 IHC_Overlay; other values
            // match no case, so nothing is blitted before saving.
            switch ((CaptureStyle)style)
            {
                case CaptureStyle.Raw:
                    Graphics.Blit(screenCameraTexture, renderTexture);
                    break;
                
                case CaptureStyle.IHC_Raw:
                    Graphics.Blit(screenCameraTexture, renderTexture, invertHighContrast);
                    break;
                
                case CaptureStyle.IHC_Overlay:
                    // Overlay strength and offset are random for each capture: power between 0.2
                    // and 0.8, and an offset within the unit square.
                    float power = UnityEngine.Random.Range(0.2f, 0.8f);
                    Vector2 offset = new Vector2(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f));
                    invertHighContrast.SetFloat(OverlayPowerID, power);
                    invertHighContrast.SetVector(OverlayOffsetID, offset);
                    Graphics.Blit(screenCameraTexture, renderTexture, invertHighContrast);
                    break;
            }
            // File names use UTC time to the second, so two captures within one second write to
            // the same path.
            SaveRenderTexture(renderTexture, $"{Application.persistentDataPath}/screenshots/{DateTime.Now.ToUniversalTime():yyyy-MM-ddTHH-mm-ss}.png");
        }

        private static void SaveRenderTexture(RenderTexture rt, string pngOutPath) 
        {
            RenderTexture previous = RenderTexture.active; 
            Texture2D tex = new Texture2D(rt.width, rt.height); 
            // ReadPixels copies from the active render texture, so rt is made active first and the
            // previous one is restored afterwards.
            RenderTexture.active = rt; 
            tex.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0); 
            tex.Apply();
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(pngOutPath));
            System.IO.File.WriteAllBytes(pngOutPath, tex.EncodeToPNG());
            RenderTexture.active = previous; 
        }
    }
}
