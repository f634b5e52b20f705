/*
 * Fades and tints a UI Graphic in over a fixed duration. A timer starts at a small random offset
 * and moves toward the Duration from a shared properties asset. Each tick samples the alpha,
 * exposure, offset and gamma curves at the normalized progress. Alpha is written to the graphic's
 * color, or to the TMP_Text color, scaled by an alpha captured when the component first
 * initializes. For other graphics, the exposure shader values also go to the rendered material
 * when the target is ExposureImage. InitializeComponent runs once, from Awake or Restart,
 * whichever comes first, and creates both material instances before applying the serialized
 * initial target.
 */
using JetBrains.Annotations;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{
    [RequireComponent(typeof(Graphic))]
    public class InterfaceExposureAnimator : MonoBehaviour
    {
        [SerializeField]
        private ValueTarget initialValueTarget;

        private static readonly int ExposureID = Shader.PropertyToID("_Exposure");
        private static readonly int OffsetID = Shader.PropertyToID("_Offset");
        private static readonly int GammaCorrectionID = Shader.PropertyToID("_GammaCorrection");

        private static readonly int ResolutionID = Shader.PropertyToID("_Resolution");
        private static readonly int PowerID = Shader.PropertyToID("_Power");
        private static readonly int MidToneID = Shader.PropertyToID("_MidTone");

        public enum ValueTarget
        {
            ExposureImage,
            HalfToneImage
        }

        [SerializeField]
        private InterfaceExposureAnimatorProperties properties;

        [SerializeField]
        private Vector2 speedVariance = new Vector2(0.75f, 1.25f);

        [SerializeField]
        private Vector2 startVariance = new Vector2(-0.05f, 0.0f);

        private Graphic graphic;

        private Material exposureMaterialInstance;
        private Material halfToneMaterialInstance;

        private TMP_Text textMesh;

        private ValueTarget valueTarget;
        private float timer;
        private float exposure;
        private float offset;
        private float gammaCorrection;
        private float alpha;
        private float lastValue;
        private float desiredAlpha;
        private bool isTextMesh;
        private float randomScalar;

        private bool isInitialized;

        private void Awake()
        {
            InitializeComponent();
        }
        protected void OnEnable()
        {
            Restart();
        }

        public void Restart()
        {
            InitializeComponent();

            // Speed multiplier for this run. With the default variance it falls between 0.75 and
            // 1.25, and between 2.25 and 3.75 when quick interface animations are enabled.
            randomScalar = UnityEngine.Random.Range(speedVariance.x, speedVariance.y) * (Preferences.Current.player.useQuickInterfaceAnimations ? 3 : 1);
            // A negative start clamps progress to 0 until the timer reaches zero, so it acts as a
            // short random delay. For example, -0.04 at speed 2 holds the first frame for 0.02
            // seconds.
            timer = UnityEngine.Random.Range(startVariance.x, startVariance.y);
            // Forced so the starting state is written even when the timer matches the last value
            // written.
            OnTimerChanged(true);
        }

        private void OnDisable()
        {
            // Resets to the first frame. This is not forced, so nothing is written if the last
            // write was already at timer 0.
            timer = 0.0f;
            OnTimerChanged();
        }

        private void LateUpdate()
        {

            // MoveTowards stops at Duration. Once finished, the timer stops changing and SetValues
            // returns early every frame.
            timer = Mathf.MoveTowards(
                current: timer,
                target: properties.Duration,
                maxDelta: (properties.UseUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime) * randomScalar
            );
            OnTimerChanged();
        }

        private void OnTimerChanged(bool force = false)
        {
            // Duration has an inspector minimum of 0.01, which keeps this division away from zero.
            var progress = Mathf.Clamp01(timer / properties.Duration);

            var exposureCurve = properties.ExposureCurve;
            var offsetCurve = properties.OffsetCurve;
            var gammaCurve = properties.GammaCorrectionCurve;
            var alphaCurve = properties.AlphaCurve;

            // Progress 0..1 is scaled by each curve's own duration, so curves keyed over any time
            // span play across the whole animation.
            exposure = exposureCurve.Evaluate(progress * exposureCurve.CalculateCurveDuration());
            offset =  offsetCurve.Evaluate(progress * offsetCurve.CalculateCurveDuration());
            gammaCorrection = gammaCurve.Evaluate(progress *  gammaCurve.CalculateCurveDuration());
            // The curve output is clamped before scaling. With desiredAlpha 0.8, a curve value of
            // 1.2 gives 0.8 and a value of 0.5 gives 0.4.
            alpha = desiredAlpha * Mathf.Clamp01(alphaCurve.Evaluate(progress * alphaCurve.CalculateCurveDuration()));

            SetValues(force);

        }

        private void SetValues(bool force = false)
        {
            // Change detection watches the timer rather than the computed values. A new
            // desiredAlpha therefore shows up only after the timer moves or a forced write.
            if (Math.Abs(lastValue - timer) < 0.0001f && !force)
                return;

            lastValue = timer;


            // Text meshes receive only alpha and get no material changes.
            if (isTextMesh)
            {
                var color = textMesh.color;
                color.a = alpha;
                textMesh.color = color;
                return;
            }

            var color2 = graphic.color;
            color2.a = alpha;
            graphic.color = color2;

            switch (valueTarget)
            {
                case ValueTarget.ExposureImage:
                    // materialForRendering is the material the canvas actually draws with.
                    // SetMaterialDirty makes the canvas pick up the new values.
                    graphic.materialForRendering.SetFloat(ExposureID, exposure);
                    graphic.materialForRendering.SetFloat(OffsetID, offset);
                    graphic.materialForRendering.SetFloat(GammaCorrectionID, gammaCorrection);
                    graphic.SetMaterialDirty();

                    break;
                // Half-tone parameters are set once in SetTarget and are not animated per frame.
                case ValueTarget.HalfToneImage:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void SetTarget(ValueTarget value, [CanBeNull] Material referenceMaterial = null)
        {
            // Calls made before initialization are ignored.
            if (!isInitialized)
                return;

            valueTarget = value;
            switch (value)
            {
                case ValueTarget.ExposureImage:
                    // Reuses the instance created at initialization and builds a new one only if
                    // it is missing.
                    if (exposureMaterialInstance == null)
                        exposureMaterialInstance = new Material(Shader.Find("UI/Exposure Image"));

                    graphic.material = exposureMaterialInstance;
                    break;
                case ValueTarget.HalfToneImage:

                    if (halfToneMaterialInstance == null)
                        halfToneMaterialInstance = new Material(Shader.Find("UI/UI_Halftone"));

                    graphic.material = halfToneMaterialInstance;

                    // When a reference material is given, its five half-tone parameters are
                    // copied; otherwise fixed values are applied.
                    if (referenceMaterial)
                    {
                        halfToneMaterialInstance.SetFloat(ResolutionID, referenceMaterial.GetFloat(ResolutionID));
                        halfToneMaterialInstance.SetFloat(ExposureID, referenceMaterial.GetFloat(ExposureID));
                        halfToneMaterialInstance.SetFloat(PowerID, referenceMaterial.GetFloat(PowerID));
                        halfToneMaterialInstance.SetFloat(OffsetID, referenceMaterial.GetFloat(OffsetID));
                        halfToneMaterialInstance.SetFloat(MidToneID, referenceMaterial.GetFloat(MidToneID));
                    }
                    else
                    {
                        halfToneMaterialInstance.SetFloat(ResolutionID, 12);
                        halfToneMaterialInstance.SetFloat(ExposureID, 1);
                        halfToneMaterialInstance.SetFloat(PowerID, 20);
                        halfToneMaterialInstance.SetFloat(OffsetID, 5);
                        halfToneMaterialInstance.SetFloat(MidToneID, 4);
                    }
                    graphic.SetMaterialDirty();

                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(value), value, null);
            }

            // Forced so the new target receives the current alpha and values immediately.
            SetValues(true);
        }

        public void SetDesiredAlpha(float value)
        {
            // Clamped to 0..1 and used as the ceiling for the animated alpha.
            desiredAlpha = Mathf.Clamp01(value);
        }

        /// <summary>
        /// Captures the graphic's current alpha as desiredAlpha. For text meshes it stops before
        /// creating any materials or applying a target.
        /// </summary>
        private  void InitializeComponent()
        {
            if (isInitialized)
                return;

            isInitialized = true;
            graphic = GetComponent<Graphic>();
            textMesh = graphic as TMP_Text;
            desiredAlpha = textMesh != null ? textMesh.color.a : graphic.color.a;

            if (textMesh != null)
            {
                isTextMesh = true;
                return;
            }

            isTextMesh = false;



            exposureMaterialInstance = new Material(Shader.Find("UI/Exposure Image"));
            halfToneMaterialInstance = new Material(Shader.Find("UI/UI_Halftone"));

            SetTarget(initialValueTarget);
        }
    }
}
