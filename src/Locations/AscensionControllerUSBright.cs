using System;
using System.Collections.Generic;
using FMODUnity;
using JetBrains.Annotations;
using ObraNex.ENA4.Audio.Components;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace ObraNex.ENA4.Locations
{
    // ReSharper disable once ClassNeverInstantiated.Global
    /// <summary>
    /// Manages the Ascension at the end of Urban Shadows, specifically its event triggers and some audio settings.
    /// </summary>
    [PublicAPI]
    public class AscensionControllerUSBright : MonoBehaviour
    {
        /// <summary>
        /// FMOD parameter names; each must match a parameter on the music event exactly or the
        /// layer silently does nothing.
        /// </summary>
        private const string ParamNameFetusIsland = "Fetus Island";
        private const string ParamNameAscent1 = "Ascent 1";
        private const string ParamNameAscent2 = "Ascent 2";
        private const string ParamNameBoardClimb = "Board Climb";
        private const string ParamNameClimbSynth = "Climb Synth";
        
        [BoxGroup("Objects")]
        [Tooltip("Objects to Enable during Ascension Sequence")]
        [SerializeField] private List<GameObject> toEnable = new List<GameObject>();
        
        [BoxGroup("Objects")]
        [Tooltip("Objects to Disable during Ascension Sequence")]
        [SerializeField] private List<GameObject> toDisable = new List<GameObject>();

        [BoxGroup("References")]
        [SerializeField]
        [Required]
        private MusicControllerTargeter musicControllerTargeter;

        [BoxGroup("References")]
        [SerializeField]
        [Required]
        private AscensionEffectsController dustbowl;
        
        [BoxGroup("Events")]
        [Tooltip("Objects to Disable during Ascension Sequence")]
        [SerializeField] private UnityEvent onCompleted;
        
        public bool IsAscending { get; private set; }
        
        /// <summary>
        /// Are any of the players on a humanboard?
        /// </summary>
        private bool PlayerOnHumanboard => PlayerCore.Instance != null && PlayerCore.Instance.Audio.LastGroundedCollision.Type == SurfaceType.Humanboard;
        private bool isInFinalSegment;
        private bool isForcingHumanBoardMusic;
        
        private bool UseHumanboardMusicLayer => PlayerOnHumanboard || isForcingHumanBoardMusic;

        private StudioEventEmitter MusicEvent => musicControllerTargeter.Target.EventEmitter;

        public event Action AscensionStateChanged = () => { };

        /// <summary>
        /// Runs every frame, so the board and synth layers follow the player and the segment flag;
        /// these two parameters are never set anywhere else. Like the other methods it skips the
        /// update when MusicEvent is missing.
        /// </summary>
        private void Update()
        {
            if (musicControllerTargeter.Target == null || MusicEvent == null)
            {
                return;
            }
            // The board layer plays only while ascending and either the player stands on a
            // humanboard or the layer is forced.
            MusicEvent.SetParameter(ParamNameBoardClimb, IsAscending && UseHumanboardMusicLayer ? 1f : 0f);
            MusicEvent.SetParameter(ParamNameClimbSynth, IsAscending && isInFinalSegment ? 1f : 0f);
        }
        
        /// <summary>
        /// Invoked when ascent is first started (when the screen fades to white)
        /// </summary>
        public void AscensionStart()
        {
            // The effects are activated before BeingControlled is set; TryDeactivate is ignored
            // while that flag is true, so other triggers cannot cut the effects mid-climb.
            dustbowl.Activate();
            dustbowl.BeingControlled = true;

            if (MusicEvent != null)
            {
                MusicEvent.SetParameter(ParamNameFetusIsland, 0f);
                MusicEvent.SetParameter(ParamNameAscent1, 1f);
            }
            
            ToggleObjects(toEnable, true);
            ToggleObjects(toDisable, false);
            
            // Both flags are cleared on start, so a value left over from an earlier run cannot
            // keep a layer on.
            IsAscending = true;
            isInFinalSegment = false;
            isForcingHumanBoardMusic = false;

            // Raised after the state fields are set, so listeners read the new state.
            AscensionStateChanged.Invoke();
        }

        /// <summary>
        /// Invoked when ascent begins to slow down, near the top of the city
        /// </summary>
        public void AscensionAdvance()
        {
            if (MusicEvent != null)
            {
                MusicEvent.SetParameter(ParamNameAscent2, 1f);
            }
        }

        /// <summary>
        /// Invoked after ascending completes and the player has walked off-screen.
        /// </summary>
        public void AscensionCompleted()
        {
            if (MusicEvent != null)
            {
                MusicEvent.SetParameter(ParamNameFetusIsland, 1f);
            }
            
            // Deactivate lowers the fog target and hides the post-process volume. BeingControlled
            // stays true until ResetAscension clears it.
            dustbowl.Deactivate();
            
            onCompleted.Invoke();

            // The state is cleared after onCompleted runs, so its listeners still see IsAscending
            // as true.
            IsAscending = false;
            isInFinalSegment = false;
            isForcingHumanBoardMusic = false;

            AscensionStateChanged.Invoke();
        }

        /// <summary>
        /// Resets all elements to their natural pre-ascension state
        /// </summary>
        public void ResetAscension()
        {
            // ResetAscension does not deactivate the effects and leaves the segment and force
            // flags as they are; it only undoes objects, music parameters and the control flag.
            IsAscending = false;
            dustbowl.BeingControlled = false;

            if (MusicEvent != null)
            {
                MusicEvent.SetParameter(ParamNameFetusIsland, 0f);
                MusicEvent.SetParameter(ParamNameAscent1, 0f);
                MusicEvent.SetParameter(ParamNameAscent2, 0f);
            }
            
            ToggleObjects(toEnable, false);
            ToggleObjects(toDisable, true);
            
            AscensionStateChanged.Invoke();
        }

        public void SetIsFinalSegment(bool value)
        {
            isInFinalSegment = value;
        }
        
        public void SetForceHumanBoardMusic(bool value)
        {
            isForcingHumanBoardMusic = value;
        }
        
        /// <summary>
        /// A null entry in the list throws when it is reached, so the remaining objects are not
        /// toggled.
        /// </summary>
        private void ToggleObjects(List<GameObject> list, bool value)
        {
            foreach (GameObject gameObj in list)
            {
                gameObj.SetActive(value);
            }
        }
    }
}
