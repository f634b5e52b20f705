/*
 * Drives a height-based blizzard effect that follows the player: each frame it maps this object's
 * height to a 0–1 value t and uses it to set fog depth and colours, particle rates and wind,
 * post-process weight and an FMOD parameter. Activate and Deactivate set the fog alpha that Update
 * fades toward and switch whether the t-driven settings are applied. BeingControlled lets an
 * owner, such as the ascension controller, keep TryDeactivate from ending the effect.
 */
using FMODUnity;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;

namespace ObraNex.ENA4.Locations
{
    public class AscensionEffectsController : MonoBehaviour
    {
        /// <summary>
        /// Property IDs are looked up once and cached so the per-frame SetColor and SetFloat calls
        /// skip the string lookup.
        /// </summary>
        private static readonly int ColorID = Shader.PropertyToID("_Color");
        private static readonly int ColorBackID = Shader.PropertyToID("Color_cff4132f36a146e89d8e4aba435a068b");
        private static readonly int TransparentDepthID = Shader.PropertyToID("Vector1_9404a93b322344479523b6fa2ef138e8");
        private static readonly int ColorDepthID = Shader.PropertyToID("Vector1_00dfbf2050824d94ad0c4814c1093f32");
        
        [Header("Fog Properties")]
        [SerializeField]
        [Required]
        private MeshRenderer depthFogObject;
        
        [SerializeField]
        [Required]
        private MeshRenderer solidFogObject;
        
        /// <summary>
        /// height.x and height.y are world Y values; at the defaults (25, 100) a height of 62.5
        /// gives t = 0.5.
        /// </summary>
        [Header("Domain Boundaries")]
        [SerializeField]
        [MinMaxSlider(0, 150)]
        [Tooltip("The minimum and maximum boundaries between which the effect fades from 0 to 100% intensity.")]
        private Vector2 height = new Vector2(25, 100);
        
        [SerializeField]
        private float minDepth;
        
        [SerializeField]
        private float maxDepth;
        
        [SerializeField]
        private float colorDepth;
        
        [SerializeField]
        private float minClip;
        
        [SerializeField]
        private float maxClip;
        
        [SerializeField]
        [Tooltip("The color of the fog effect nearby, changing from left to right as the player ascends.")]
        private Gradient nearColor;
        
        [SerializeField]
        [Tooltip("The color of the hard back wall of the fog effect, changing from left to right as the player ascends.")]
        private Gradient farColor;
        
        [SerializeField]
        private AnimationCurve driftStrength;
        
        [SerializeField]
        private AnimationCurve flurryStrength;
        
        [SerializeField]
        private AnimationCurve blizzardStrength;

        [Header("Particle Systems")]
        [SerializeField]
        [Required]
        private ParticleSystem particleControl;

        [SerializeField]
        [Required]
        private ParticleSystem snowParticles;

        [SerializeField]
        [Required]
        private ParticleSystem flurryParticles;

        [SerializeField]
        [Required]
        private ParticleSystem driftParticles;

        [Header("Snow Variables Properties")]
        [SerializeField]
        private float emission = 80;
        
        [SerializeField]
        private float travelEmission = 8;
        
        [SerializeField]
        [MinMaxSlider(-200, 5)]
        private Vector2 windTopSpeed = new Vector2(-30, -20);
        
        /// <summary>
        /// lifetime is read reversed, so x is the lifetime at the top of the range and y at the
        /// bottom; the defaults (6, 3) give 3 s at t = 0 and 6 s at t = 1.
        /// </summary>
        [SerializeField]
        [MinMaxSlider(0, 10)]
        private Vector2 lifetime = new Vector2(6f, 3f);

        [Header("Other")]
        [SerializeField]
        [Required]
        private Volume postProcessVolume;

        [SerializeField]
        [Required]
        private StudioEventEmitter baseSound;

        [SerializeField]
        private UnityEvent onActivate;

        [SerializeField]
        private UnityEvent onDeactivate;
        
        private bool isActive;
        private Material fogMat;
        private float targetAlpha;
        private float alpha;

        [SerializeField]
        private float fadeTime = 1;
        
        private Vector3 PlayerPosition => PlayerCore.Instance.transform.position;

        public bool BeingControlled { get; set; }

        private void Start()
        {
            
            if(depthFogObject != null)
            {
                // The renderer's material is copied and reassigned so the colour and depth writes
                // below change only this renderer, not a shared material asset.
                fogMat = new Material(depthFogObject.material);
                depthFogObject.material = fogMat;

                var value = nearColor.Evaluate(0);
                value.a = alpha;
                fogMat.SetColor(ColorID, value);
            }
        }

        private void Update()
        {
            if(depthFogObject == null)
            {
                return;
            }
            
            // t reads this object's height before it is moved to the player further down, so it
            // reflects the position set on the previous frame.
            float t = Mathf.Clamp01(Mathf.InverseLerp(height[0], height[1], transform.position.y));
            
            var col = nearColor.Evaluate(t);
            
            // Alpha moves by deltaTime / fadeTime each frame, so fadeTime 1 fades from 0 to 1 in
            // one second; a fadeTime of 0 makes the step infinite and alpha snaps to the target.
            alpha = Mathf.MoveTowards(alpha, targetAlpha, Time.deltaTime / fadeTime);
            col.a = alpha;
            
            fogMat.SetColor(ColorID, col);

            transform.position = PlayerPosition;

            if(isActive)
            {
                fogMat.SetFloat(TransparentDepthID, Mathf.Lerp(minDepth, maxDepth, t));
                solidFogObject.transform.localScale = Vector3.one * Mathf.Lerp(minClip, maxClip, t);
                
                fogMat.SetFloat(ColorDepthID, Mathf.Max(Mathf.Lerp(minDepth, maxDepth, t) + colorDepth, 1));
                var backCol = farColor.Evaluate(t);
                fogMat.SetColor(ColorBackID, backCol);

                // Particle module structs write through to their system, so setting properties on
                // these local copies changes the live particle systems.
                var snowEmission = snowParticles.emission;
                var mainS = snowParticles.main;
                var veloS = snowParticles.velocityOverLifetime;

                var flurryEmission = flurryParticles.emission;
                var shapeF = flurryParticles.shape;

                var driftEmission = driftParticles.emission;
                var veloD = driftParticles.velocityOverLifetime;

                flurryEmission.rateOverTimeMultiplier = flurryStrength.Evaluate(t);
                driftEmission.rateOverTimeMultiplier = driftStrength.Evaluate(t);
                // With the default emission 80 and travelEmission 8, t = 0.5 gives 40 particles
                // per second and 4 per unit travelled; at t = 0 snow stops.
                snowEmission.rateOverTimeMultiplier = Mathf.Lerp(0, emission, t);
                snowEmission.rateOverDistanceMultiplier = Mathf.Lerp(0, travelEmission, t);
                
                // One wind range is shared by snow and drift; at t = 0.5 the default windTopSpeed
                // (-30, -20) gives an x velocity between -15 and -10.
                var velocityThing = new ParticleSystem.MinMaxCurve(Mathf.Lerp(0, windTopSpeed[0], t), Mathf.Lerp(0, windTopSpeed[1], t));
                veloS.x = velocityThing;
                veloD.x = velocityThing;

                mainS.startLifetime = Mathf.Lerp(lifetime[1], lifetime[0], t);

                postProcessVolume.weight = blizzardStrength.Evaluate(t);

                shapeF.radiusThickness = blizzardStrength.Evaluate(t);

                baseSound.SetParameter("BlizzardStrength", t);
            }

            
            // Visibility is settled after every fade step, even while inactive, so fading out
            // hides the fog once alpha falls to 0.01. The solid wall shows only above 0.99, when
            // the material also drops to queue 2999, just before Unity's transparent queue.
            depthFogObject.gameObject.SetActive(alpha > 0.01f);
            solidFogObject.gameObject.SetActive(alpha > 0.99f);
            fogMat.renderQueue = alpha > 0.99 ? 2999 : 3000;
        }

        public void Activate()
        {
            targetAlpha = 1f;
            postProcessVolume.gameObject.SetActive(true);
            isActive = true;
            onActivate.Invoke();
        }

        /// <summary>
        /// Deactivate only sets the target; the fog keeps fading in Update, but the t-driven
        /// particle, volume and sound values stop updating and keep their last values.
        /// </summary>
        public void Deactivate()
        {
            targetAlpha = 0f;
            postProcessVolume.gameObject.SetActive(false);
            isActive = false;
            onDeactivate.Invoke();
        }

        /// <summary>
        /// Skipped while BeingControlled is true, so general triggers cannot end the effect while
        /// another controller owns it; Deactivate itself ignores the flag.
        /// </summary>
        public void TryDeactivate()
        {
            if(BeingControlled)
            {
                return;
            }

            Deactivate();
        }
    }
}
