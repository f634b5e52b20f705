/*
 * Builds, on first use, a shared overlay canvas whose frame object carries an Animator, a
 * TalkingAnimator and five image layers, so callers can play a RuntimeAnimatorController on screen
 * through static methods. Play resets the layers, assigns the controller, shows the canvas and
 * turns talking animation on. Stop undoes each of these steps. Layers are gathered from the
 * frame's children in Start and are reset to no sprite, pixel ratio 1 and a centred position on
 * each play and stop.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{
    [ExecuteAlways]
    public class ScreenSpaceAnimator : MonoBehaviour
    {
        /// <summary>
        /// Filled in Start from the frame's children; the capacity matches the number of layers
        /// CreateInstance builds.
        /// </summary>
        private readonly List<Layer> layers = new List<Layer>(LayerCount);

        private const int LayerCount = 5;

        /// <summary>
        /// Set only by CreateInstance. The component lives on the frame object, not on the canvas
        /// root.
        /// </summary>
        private static ScreenSpaceAnimator instance;
        private static ScreenSpaceAnimator Instance
        {
            get
            {
                if (instance == null)
                    InitializeInstance();
                return instance;
            }
        }

        public static Animator AnimatorComponent => Instance.animator;
        
        //Static declaration stuff
        private static void CreateInstance()
        {
            GameObject canvasGameObject = new GameObject("Screen Space Animator");
            Canvas canvas = canvasGameObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Sorting order -1 draws this canvas beneath overlay canvases left at the default
            // order 0.
            canvas.sortingOrder = -1;

            //Configures the canvas scaler
            CanvasScaler scaler = canvasGameObject.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
            scaler.matchWidthOrHeight = 1.0f;
            
            //rect transform reference
            GameObject frameRect = new GameObject("Frame Rect", typeof(RectTransform));
            RectTransform rectTransform = frameRect.GetComponent<RectTransform>();
            rectTransform.SetParent(canvasGameObject.transform);
            rectTransform.sizeDelta = new Vector2(1920, 1080);
            rectTransform.anchoredPosition = Vector2.zero;
            
            // The Animator and TalkingAnimator share this object because TalkingAnimator finds the
            // Animator with GetComponent in its Awake.
            frameRect.AddComponent<Animator>();
            
            frameRect.AddComponent<TalkingAnimator>();

            // Layer names are numbered from 1, and each layer scales itself to its sprite size.
            for (int i = 1; i <= LayerCount; i++)
            {
                GameObject layerObject = new GameObject($"Layer {i}", typeof(CanvasRenderer), typeof(Image), typeof(PivotedLayoutElement));
                layerObject.GetComponent<PivotedLayoutElement>().SetScalingMode(PivotedLayoutElement.ScalingMode.ScaleToSpriteSize);
                
                RectTransform rt = layerObject.GetComponent<RectTransform>();
                rt.SetParent(rectTransform);
                rt.anchoredPosition = Vector2.zero;
            }

            // AddComponent on an active object runs Awake at once, so adding this component last
            // lets its lookups find the Canvas, Animator and TalkingAnimator already in place.
            instance = frameRect.AddComponent<ScreenSpaceAnimator>();
            // The canvas starts hidden, so Start, and with it the layer list, waits until the
            // first Play activates it. On that first Play the reset therefore finds no layers yet.
            canvasGameObject.SetActive(false);
        }

        public static void InitializeInstance()
        {
            if (instance == null)
                CreateInstance();
        }

        public static void Play(RuntimeAnimatorController controller)
        {
            Instance.PlayInternal(controller);
        }

        public static void Stop()
        {
            Instance.StopInternal();
        }

        public static void Stop(RuntimeAnimatorController controller)
        {
            Instance.StopInternal(controller);
        }

        //MonoBehavior stuff
        private Canvas canvas;

        private Animator animator;

        private TalkingAnimator talkingAnimator;

        private void Awake()
        {
            // transform.root is the canvas object built in CreateInstance, which is hidden and
            // shown to show or hide the whole animation.
            canvas = transform.root.GetComponent<Canvas>();
            animator = GetComponent<Animator>();
            talkingAnimator = GetComponent<TalkingAnimator>();
        }

        private void Start()
        {
            for (int i = 0; i < transform.childCount; i++)
                layers.Add(new Layer(transform.GetChild(i).gameObject));
        }

        //Actual functionality
        private void PlayInternal(RuntimeAnimatorController controller)
        {
            // Resets before swapping controllers so sprites and positions left by the previous
            // animation do not carry over.
            ResetModifications();
            animator.runtimeAnimatorController = controller;
            canvas.gameObject.SetActive(true);
            // Re-reads which talking parameters the new controller defines before talking updates
            // are switched on.
            talkingAnimator.UpdateValidParameters();
            talkingAnimator.SetShouldAnimate(true);
        }

        private void StopInternal()
        {
            canvas.gameObject.SetActive(false);
            talkingAnimator.SetShouldAnimate(false);
            animator.runtimeAnimatorController = null;
            ResetModifications();
        }

        private void StopInternal(RuntimeAnimatorController controller)
        {
            // Stops only when the given controller is the one playing, so one caller cannot end
            // another caller's animation; null does nothing.
            if (controller == null || animator.runtimeAnimatorController != controller)
                return;
            StopInternal();
        }

        private void ResetModifications()
        {
            foreach (Layer layer in layers)
                layer.Reset();
        }

        private class Layer
        {
            private readonly PivotedLayoutElement layoutElement;
            private readonly RectTransform rectTransform;
            private readonly Image image;

            public Layer(GameObject layerObject)
            {
                layoutElement = layerObject.GetComponent<PivotedLayoutElement>();
                rectTransform = layerObject.GetComponent<RectTransform>();
                image = layerObject.GetComponent<Image>();
            }

            public void Reset()
            {
                image.sprite = null;
                layoutElement.SetPixelRatio(1.0f, true);
                rectTransform.anchoredPosition = Vector2.zero;
            }
        }
    }
}
