/*
 * Animates letter sprites and a burst of confetti. The letters loop forever from a shared clock,
 * each shifted by its own frame offset so they stay in step. Confetti plays once per PlayConfetti
 * call, stepping through its sprites at a fixed frame time and then hiding again.
 */
using System;
using System.Collections;
using JetBrains.Annotations;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
    public class MituAnimationController : MonoBehaviour
    {
        // ---- serialized fields ----
        [BoxGroup("Components")][SerializeField]
        private SpriteRenderer[] letterRenderers = new SpriteRenderer[4];
        
        [BoxGroup("Components")][SerializeField]
        private SpriteRenderer[] confettiRenderers = new SpriteRenderer[4];

        [BoxGroup("Sprites")][SerializeField]
        private Sprite[] letterSprites;

        [BoxGroup("Sprites")][SerializeField]
        private Sprite[] confettiSprites;

        [BoxGroup("Timing")][SerializeField]
        private int[] letterOffsets = { 0, 3, 7, 13 };

        [BoxGroup("Timing")][SerializeField]
        private float letterFrameTime = 0.084f;

        [BoxGroup("Timing")][SerializeField]
        private float confettiFrameTime = 0.042f;

        // ---- lifecycle ----
        private void Start()
        {
            SetConfettiVisible(false);
        }

        private void Update()
        {
            // The frame comes from the time since the level loaded rather than from a counter, so
            // frame rate does not shift the phase. For example, at 1.0 s and 0.084 s per frame,
            // globalFrame is 11.
            var globalFrame = (int)Math.Floor(Time.timeSinceLevelLoadAsDouble / letterFrameTime);

            for (var i = 0; i < letterRenderers.Length; i++)
            {
                // Renderers beyond the end of the offsets array reuse its last offset. With the
                // default offsets and 8 letter sprites, the third letter (offset 7) at frame 11
                // shows sprite (11 + 7) % 8 = 2.
                var offset = letterOffsets[Mathf.Min(i, letterOffsets.Length - 1)];
                letterRenderers[i].sprite = letterSprites[(globalFrame + offset) % letterSprites.Length];
            }
        }

        [UsedImplicitly]
        public void PlayConfetti()
        {
            // Cancel any current confetti run before starting fresh
            SetConfettiVisible(false);
            StopAllCoroutines();
            StartCoroutine(ConfettiRunner());
        }

        private IEnumerator ConfettiRunner()
        {
            try
            {
                SetConfettiVisible(true);

                // Collect only assigned slots
                float t = 0f;
                while (Mathf.FloorToInt(t) < confettiSprites.Length)
                {
                    foreach (SpriteRenderer confettiRenderer in confettiRenderers)
                    {
                        // Unassigned renderer slots are skipped here, as in SetConfettiVisible.
                        if (confettiRenderer != null)
                            confettiRenderer.sprite = confettiSprites[Mathf.FloorToInt(t)];
                    }
                    yield return null;
                    // t counts confetti frames and grows by the share of a frame time that has
                    // passed. At 60 fps and 0.042 s it grows by about 0.4, so each sprite holds
                    // for two or three rendered frames, and the loop ends once floor(t) reaches
                    // the sprite count.
                    t += Time.deltaTime / confettiFrameTime;
                }
            }
            finally
            {
                // Always restore regardless of how this run ended
                SetConfettiVisible(false);
            }
        }

        private void SetConfettiVisible(bool value)
        {
            foreach (var r in confettiRenderers)
                if (r != null) r.enabled = value;
        }
    }
}
