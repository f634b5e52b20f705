/*
 * Fades a fog mesh that follows the player and toggles an Animator bool and an optional
 * screen-space effect. The fog's opacity lives in the alpha of its material colour and moves each
 * frame toward targetAlpha, which Activate and Deactivate set and other scripts may write directly
 * while the effect is active. beingControlled lets an owner block TryDeactivate.
 */
using ObraNex.ENA4.UI;
using UnityEngine;
using UnityEngine.Events;

namespace ObraNex.ENA4.Locations
{
    [RequireComponent(typeof(Animator))]
    public class DustbowlController : MonoBehaviour
    {
        private static readonly int ColorID = Shader.PropertyToID("_Color");
        
        [SerializeField]
        private GameObject screenEffect;
        
        [SerializeField]
        private MeshRenderer depthFogObject;
        
        [SerializeField]
        private MeshRenderer solidFogObject;
        
        [SerializeField]
        private float fadeSpeed = 1f;
        
        [SerializeField]
        private UnityEvent onActivate;

        [SerializeField]
        private UnityEvent onDeactivate;
        
        private Animator anim;
        private static readonly int ActiveID = Animator.StringToHash("Active");
        
        private bool isActive;
        private bool fogVisible;
        private Material fogMat;

        [HideInInspector]
        public float targetAlpha;
        [HideInInspector]
        public bool beingControlled;
        
        private Vector3 PlayerPosition => PlayerCore.Instance.transform.position;

        private void Start()
        {
            anim = GetComponent<Animator>();

            if(depthFogObject != null)
            {
                // The material is copied so fades affect only this renderer, and its alpha is
                // zeroed so the fog starts hidden.
                fogMat = new Material(depthFogObject.material);
                depthFogObject.material = fogMat;

                var c = fogMat.GetColor(ColorID);
                c.a = 0;
                fogMat.SetColor(ColorID, c);
            }
        }

        private void Update()
        {
            if(depthFogObject == null)
            {
                return;
            }
            
            if(isActive)
            {
                depthFogObject.gameObject.SetActive(true);
                transform.position = PlayerPosition;
            }
            else
            {
                // While inactive the target is forced to 0 every frame, so writes to targetAlpha
                // from other scripts only take effect after Activate.
                targetAlpha = 0f;
            }

            var col = fogMat.GetColor(ColorID);
            // Alpha moves fadeSpeed units per second; the default 1 fades from 0 to 1 in one
            // second.
            col.a = Mathf.MoveTowards(col.a, targetAlpha, Time.deltaTime * fadeSpeed);
            fogMat.SetColor(ColorID, col);
            
            depthFogObject.gameObject.SetActive(col.a > 0.01f);
            solidFogObject.gameObject.SetActive(col.a > 0.99f);
            fogMat.renderQueue = col.a > 0.99 ? 2999 : 3000;
        }

        /// <summary>
        /// The default alpha of 0 means a bare Activate starts the animator and screen effect
        /// without fading the fog in; a caller must raise targetAlpha afterwards.
        /// </summary>
        public void Activate(float alpha = 0f)
        {
            if(screenEffect != null)
            {
                ScreenSpaceEffectManager.FindScreenSpaceEffect(screenEffect).Play();
            }
            
            anim.SetBool(ActiveID, true);
            targetAlpha = alpha;
            isActive = true;
            onActivate.Invoke();
        }

        public void Deactivate(float alpha = 0f)
        {
            if(screenEffect != null)
            {
                ScreenSpaceEffectManager.FindScreenSpaceEffect(screenEffect).Stop();
            }
            
            anim.SetBool(ActiveID, false);
            targetAlpha = alpha;
            isActive = false;
            onDeactivate.Invoke();
        }

        public void TryDeactivate(float alpha = 0f)
        {
            if(beingControlled)
            {
                return;
            }

            Deactivate(alpha);
        }
    }
}
