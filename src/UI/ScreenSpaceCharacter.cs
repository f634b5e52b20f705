using ObraNex.ENA4.Rendering;
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{
    public class ScreenSpaceCharacter : MonoBehaviour
    {
        private static ScreenSpaceCharacter instance;

        private static ScreenSpaceCharacter Instance
        {
            get
            {
                if (instance == null)
                    InitializeInstance();
                return instance;
            }
        }

        private static void CreateInstance()
        {
            GameObject canvasGameObject = new GameObject("Screen Space Character");
            Canvas canvas = canvasGameObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Draws beneath overlay canvases at the default sorting order of 0.
            canvas.sortingOrder = -1;

            //Configures the canvas scaler
            CanvasScaler scaler = canvasGameObject.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            // No match mode is set, so the scaler uses the default width/height matching. With 1.0
            // it scales only by screen height: a 2160-pixel-high screen gives a scale of 2.
            scaler.matchWidthOrHeight = 1.0f;
            
            GameObject outputGameObject =
                new GameObject("Output", typeof(CanvasRenderer), typeof(Image), typeof(SpriteAnimator), typeof(PivotedLayoutElement));
            outputGameObject.transform.SetParent(canvasGameObject.transform);

            // Added while the canvas is still active, so Awake runs at once and
            // GetComponentInParent can find the canvas.
            instance = outputGameObject.AddComponent<ScreenSpaceCharacter>();
            // Hidden until the first Play.
            canvasGameObject.SetActive(false);
        }
        
        public static void InitializeInstance()
        {
            if (instance == null)
                CreateInstance();
        }

        /// <summary> Sets this <see cref="PivotedLayoutElement.ScalingMode"/> for this character </summary>
        /// <param name="scalingMode"> The new scaling mode to use </param>
        public static void SetScalingMode(PivotedLayoutElement.ScalingMode scalingMode)
        {
            Instance.SetScalingModeInternal(scalingMode);
        }

        /// <summary> Plays this sprite animation on the character </summary>
        /// <param name="animation"> The animation to play, or null to show nothing </param>
        public static void Play(SpriteAnimator.Animation animation)
        {
            Instance.PlayInternal(animation);
        }

        /// <summary>
        /// Loads this sprite animation on the character, without switching to it
        /// </summary>
        /// <param name="key"> The key to bind the sprite animation to </param>
        /// <param name="animation"> The animation to load </param>
        public static void Load(string key, SpriteAnimator.Animation animation)
        {
            Instance.LoadInternal(key, animation);
        }

        /// <summary> Stops the character animation </summary>
        public static void Stop()
        {
            Instance.StopInternal();
        }
        
        //MonoBehaviour related stuff
        private Canvas canvas;
        private SpriteAnimator spriteAnimator;
        
        private PivotedLayoutElement pivotedLayoutElement;

        private void Awake()
        {
            // The canvas sits on the parent object, so Stop deactivates the whole canvas and not
            // just this object.
            canvas = GetComponentInParent<Canvas>();
            spriteAnimator = GetComponent<SpriteAnimator>();
            pivotedLayoutElement = GetComponent<PivotedLayoutElement>();
        }

        //Actual functionality
        private void SetScalingModeInternal(PivotedLayoutElement.ScalingMode scalingMode)
        {
            pivotedLayoutElement.SetScalingMode(scalingMode);
        }

        private void PlayInternal(SpriteAnimator.Animation spriteAnimation)
        {
            // The animation is applied before the canvas is shown, so the last frame never flashes
            // for one frame.
            spriteAnimator.Play(spriteAnimation);
            canvas.gameObject.SetActive(true);
        }

        /// <summary>
        /// Only loads the animation. It never shows the canvas.
        /// </summary>
        private void LoadInternal(string key, SpriteAnimator.Animation spriteAnimation)
        {
            spriteAnimator.Load(key, spriteAnimation);
        }

        private void StopInternal()
        {
            canvas.gameObject.SetActive(false);
        }
    }
}
