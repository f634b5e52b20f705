/*
 * Plays a scripted exit sequence for the player, started from outside through StartTransition. The
 * coroutine locks the game context, steers the player's view and movement, disarms them and adds
 * black letterbox bars, then plays one screen effect. After a delay it plays a fade effect while
 * the bars shift from black to white, opens a dialogue node on the required NPCInteractable, and
 * finally asks the scene changer to switch scenes. Every override it places is keyed to this
 * component and is undone in the coroutine's finally block.
 */
using System.Collections;
using UnityEngine;
using ObraNex.ENA4.UI;
using NaughtyAttributes;

namespace ObraNex.ENA4.Locations
{
    [RequireComponent(typeof(NPCInteractable))]
    public class BrokenTheodoraTransition : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField][Required]
        private SceneChangeEmitter sceneChanger;

        [SerializeField][Required]
        private GameObject screenEffectFade;

        [SerializeField][Required]
        private GameObject screenEffectPet;

        [SerializeField][Required]
        private Transform lookTarget;
        
        [SerializeField][Required]
        private Transform moveTarget;

        
        [Header("Sequence Properties")]
        [SerializeField][Min(0f)]
        private float startFadeAfter = 4f;

        [SerializeField][Min(0f)]
        private float changeSceneAfter = 5f;
        
        [SerializeField]
        private string exitDialogueNode = "Theodora_TouchMemories";


        [Header("Initial Fade Properties")]
        [SerializeField]
        private FadeScreenEffect.FadeProperties fadeProperties;

        private NPCInteractable exitNPC;
        private PlayerCore PlayerCore => PlayerCore.Instance;

        private void Start()
        {
            // The NPCInteractable is guaranteed by RequireComponent, and Transition uses it to
            // open the exit dialogue.
            exitNPC = GetComponent<NPCInteractable>();
        }

        /// <summary>
        /// Repeats the restriction and letterbox cleanup so both are released if the component is
        /// destroyed while the sequence is still running.
        /// </summary>
        private void OnDestroy()
        {
            GameContext.RemoveRestriction(this);
            LetterboxFilter.ClearFit(this);
        }

        public void StartTransition()
        {
            StartCoroutine(Transition());
        }

        /// <summary>
        /// Timing with startFadeAfter 4, changeSceneAfter 5 and an exit duration of 1: the fade
        /// starts at 4 s, the bars reach white at 5 s, the dialogue opens at 6 s and the scene
        /// change is requested at 11 s.
        /// </summary>
        private IEnumerator Transition()
        {
            try
            {
                GameContext.SetRestriction(this, GameContext.RestrictContext.Generic);
                PlayerCore.Viewer.SetLookTarget(lookTarget, 0.14f);
                PlayerCore.Mover.SetMoveTarget(moveTarget, 2f, false);
                PlayerCore.Viewer.SetFOVOverride(65f);
                PlayerCore.Viewer.SetFOVTimingOverride(0.5f);
                PlayerCore.Equipment.SetDisarm(this, -1f);
                LetterboxFilter.SetFit(new LetterboxFilter.FitParameters(
                    16, 9,
                    LetterboxFilter.FitMode.UseEither,
                    Color.black,
                    0.5f, 0f, this, 0f, 0f));
                ScreenSpaceEffectManager.FindScreenSpaceEffect(screenEffectPet).Play();

                yield return new WaitForSeconds(startFadeAfter);

                var screen = ScreenSpaceEffectManager.FindScreenSpaceEffect(screenEffectFade);
                screen.Play();
                // The fade properties are applied only when the found effect carries a
                // FadeScreenEffect; otherwise it plays with its own settings.
                if (screen.TryGetComponent(out FadeScreenEffect fadeEffect))
                    fadeEffect.SetProperties(fadeProperties);

                float timer = 0f;
                // If exit.duration is zero or less, the loop is skipped, so the division below
                // never runs with a zero divisor; halfway through, the ratio is 0.5 and the bars
                // are mid grey.
                while (timer < fadeProperties.exit.duration)
                {
                    timer += Time.deltaTime;
                    Color lerpColor = Color.Lerp(Color.black, Color.white, Mathf.Clamp01(timer / fadeProperties.exit.duration));
                    var parameter = new LetterboxFilter.FitParameters(
                        16, 9,
                        LetterboxFilter.FitMode.UseEither,
                        lerpColor, 0.5f, 0f, this, 0f, 0f);

                    // The fit entry belongs to this component, so the previous frame's entry is
                    // cleared before the new colour is set.
                    LetterboxFilter.ClearFit(this);
                    LetterboxFilter.SetFit(parameter);
                    yield return null;
                }
                
                // Sets white directly so the bars end white even when the loop above did not run.
                var finalParameter = new LetterboxFilter.FitParameters(
                    16, 9,
                    LetterboxFilter.FitMode.UseEither,
                    Color.white, 0.5f, 0f, this, 0f, 0f);
                LetterboxFilter.ClearFit(this);
                LetterboxFilter.SetFit(finalParameter);
                yield return new WaitForSeconds(fadeProperties.exit.duration);
                
                exitNPC.StartDialogue(exitDialogueNode);
                yield return new WaitForSeconds(changeSceneAfter);
                sceneChanger.ChangeScene();
                
                // Shouldn't get here unless the scene change fails
                yield return new WaitForSeconds(10f);
            }
            finally
            {
                // Clean-up to restore the player.
                PlayerCore.Viewer.ClearFOVOverride();
                PlayerCore.Viewer.ClearFOVTimingOverride();
                PlayerCore.Viewer.ClearLookTarget();
                PlayerCore.Mover.ClearMoveTarget();
                PlayerCore.Equipment.UnsetDisarm(this);
                
                GameContext.RemoveRestriction(this);
                LetterboxFilter.ClearFit(this);
            }
        }
    }
}
