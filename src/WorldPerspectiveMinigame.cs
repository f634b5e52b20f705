/*
 * Runs a camera-driven minigame as one coroutine that steps through initializing, intro, starting,
 * playing, ending, outro and terminating states. Each step has virtual hooks and inspector events
 * that subclasses can extend. Interact starts a run. Initialize makes the virtual camera live and
 * registers overlay and context restrictions, which Terminate later removes. During play, GameCore
 * calls UpdateGame every frame and UpdateCamera feeds look input into the chosen aim mode, both
 * until the shared GameResult records a stop from the subclass, the pause input or the static
 * RequestExitGame.
 */
using System;
using System.Collections;
using Febucci.UI.Core;
using ObraNex.ENA4.Rendering;
using ObraNex.ENA4.UI;
using NaughtyAttributes;
using Cinemachine;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Serialization;

namespace ObraNex.ENA4
{
    // Base class for getting a mini-game running.
    public class WorldPerspectiveMinigame : MonoBehaviour
    {
        /// <summary>
        /// Selects how ProcessAim turns look input into framing each frame; Explicit leaves the
        /// composer and the aim extension untouched so a subclass can drive them.
        /// </summary>
        protected enum AimMode
        {
            Explicit = -1,
            Fixed = 0,
            Elastic = 1,
            ClampedAim = 2,
            FixedWithCrosshair = 3
        }
        
        /// <summary>
        /// Set by Initialize, and cleared by Terminate only if it still points at this instance, so
        /// a newer minigame's registration is not wiped.
        /// </summary>
        public static WorldPerspectiveMinigame CurrentMinigame { get; private set; }
        
        [Header("Components")]
        [SerializeField, Required] protected CinemachineVirtualCamera virtualCamera;
        [SerializeField] private bool usePlayerFovOnCamera;
        [SerializeField] private bool deprioritizeVirtualCameraInOutro;

        [Header("Aim Mode")]
        [SerializeField] protected AimMode aimMode = AimMode.Elastic;

        /// <summary>
        /// Largest offset from screen center, in composer screen units, that elastic aim can push
        /// the framing.
        /// </summary>
        [Header("Aim Mode - Elastic Config"), ShowIf(nameof(UseElasticAim)), SerializeField, Range(0f, 1f)]
        private float elasticMaxDistance = 0.1f;
    
        /// <summary>
        /// Per-axis limits for the clamped aim angle, x horizontal and y vertical; the angle stays
        /// within plus or minus these.
        /// </summary>
        [Header("Aim Mode - Clamped Config"), ShowIf(nameof(UseClampedAim)), SerializeField, Min(0)]
        private Vector2 clampAimMaxValues = new Vector2(60, 45);
    
        /// <summary>
        /// Scales both the mouse and the stick contributions in clamped aim.
        /// </summary>
        [ShowIf(nameof(UseClampedAim)), SerializeField, Min(0.001f)]
        private float clampAimSensitivityScalar = 0.2f;
    
        /// <summary>
        /// Converts the crosshair's distance from center into an aim angle in FixedWithCrosshair
        /// mode.
        /// </summary>
        [Header("Aim Mode - Crosshair Config"), ShowIf(nameof(UsesCrosshairAim)),
         Tooltip("How much the camera will rotate with the crosshair"), SerializeField, Range(0, 10)]
        private float crosshairAimDeviation = 5;
        
        [Header("Game Rules"), SerializeField] private int gameID;
        [SerializeField, Tooltip("When true the player can use the pause input to leave the minigame.")]
        private bool canCancelGame;

        [Header("Intro/Outro Directors [Optional]")]
        [SerializeField] private WorldMinigameIntroProperties screenIntroProperties;
        [SerializeField, Tooltip("Default implementation of an intro cinematic. Not required.")]
        private PlayableDirector introDirector;
        [SerializeField, Tooltip("Default implementation of an outro cinematic. Not required.")]
        private PlayableDirector outroDirector;

        [Foldout("Events")]
        [SerializeField, FormerlySerializedAs("gameBegin"), Tooltip("Invoked when the game first begins, before any intro cutscene.")]
        private UnityEvent onInitialize;
        [Foldout("Events")]
        [SerializeField, FormerlySerializedAs("gameStart"), Tooltip("Invoked when the game starts, after any intro cutscene.")]
        private UnityEvent onStart;
        [Foldout("Events")]
        [SerializeField, FormerlySerializedAs("gameWin"), Tooltip("Invoked after the game ends if the game was in the win state.")]
        private UnityEvent onWin;
        [Foldout("Events")]
        [SerializeField, FormerlySerializedAs("gameEnd"), Tooltip("Invoked when the game ends before the outro, regardless of win/fail state.")]
        private UnityEvent onEnd;
        [Foldout("Events")]
        [SerializeField, FormerlySerializedAs("gameTerminate"), Tooltip("Invoked when the game terminates after the outro, regardless of win/fail state.")]
        private UnityEvent onTerminate;

        protected InputGuide inputGuide;
        protected MinigameCrosshair crosshair;
        protected Rewired.Player player;
        protected Camera mainCamera;

        private bool isInteracting;
        /// <summary>
        /// Shared stop and win record, read by the play loop, UpdateCamera, DidStopGame and
        /// DidWinGame. It is replaced at the start of each run and again in OnGameStart.
        /// </summary>
        protected GameResult gameResult = new GameResult();
        
        // Animation properties
        private readonly float lookSmoothTime = .1f;
        /// <summary>
        /// Converts accumulated mouse deltas into composer units in elastic aim; see the worked
        /// example in ProcessAim.
        /// </summary>
        private readonly float mouseLookScalar = .0025f;

        private const int PauseActionId = 7;
        
        /// <summary>
        /// Set by the directors' stopped callbacks, which are wired in OnEnable, and polled by
        /// GameIntro and GameOutro.
        /// </summary>
        private bool didIntroStop;
        private bool didOutroStop;
        /// <summary>
        /// Fetched from the virtual camera in Initialize. When the camera has no composer this is
        /// null and the composer helpers fall back to center.
        /// </summary>
        private CinemachineComposer composer;
        
        private bool UseElasticAim => aimMode == AimMode.Elastic;
        private bool UseClampedAim => aimMode == AimMode.ClampedAim;
        private bool UsesCrosshairAim => aimMode == AimMode.FixedWithCrosshair;
        
        protected virtual void Start()
        {
            inputGuide = GetComponent<InputGuide>();
            player = Rewired.ReInput.players.GetPlayer(0);
        }

        protected virtual void OnEnable()
        {
            SubscribeToDirectors();
        }

        protected virtual void OnDisable()
        {
            UnsubscribeFromDirectors();
        }

        /// <summary>
        /// Removes the static RequestExit handler if the object is destroyed mid-game, so the
        /// static event no longer calls into it.
        /// </summary>
        private void OnDestroy() => Unsubscribe();

        public void Interact()
        {
            // Ignored while a run is active; isInteracting is cleared only in Terminate.
            if (!isInteracting)
                StartCoroutine(MinigameRunner());
        }

        private IEnumerator MinigameRunner()
        {
            // Gives each run a fresh result, so a stop from the previous run does not end this one
            // at once.
            gameResult = new GameResult();
            isInteracting = true;
            mainCamera = Camera.main;
            
            // Early init
            State = GameState.Initializing;
            Initialize();
            // Each hook is wrapped so that an exception from a subclass or an event listener is
            // logged and the run still goes on to termination.
            try
            {
                OnGameInitialize();
            }
            catch (Exception exc)
            {
                Debug.LogException(exc);
            }

            // Intro
            
            if (screenIntroProperties && ShouldPlayIntro)
            {
                // The screen effect plays only while ShouldPlayIntro is true; clearing it skips
                // the effect on later runs. The fixed two-second wait lets the effect play before
                // the intro director starts.
                ShouldPlayIntro = false;
                CreateScreenEffect(screenIntroProperties);
                yield return new WaitForSeconds(2);
            }

            State = GameState.Intro;
            yield return StartCoroutine(GameIntro());
            
            // Start game
            try
            { 
                State = GameState.Starting;
                OnGameStart();
            }
            catch (Exception exc)
            {
                Debug.LogException(exc);
            }
            
            State = GameState.Playing;
            // RequestExitGame reaches this minigame only from here until Unsubscribe runs after
            // the loop.
            Subscribe();
            // Runs alongside the loop below and ends by itself once DidStopGame turns true.
            StartCoroutine(UpdateCamera());
            
            // Repeats GameCore in case an override returns before a stop; the default GameCore
            // returns only once the game has stopped.
            while (!DidStopGame)
            {
                yield return StartCoroutine(GameCore());
            }
            Unsubscribe();
            gameResult.didStop = true;
            
            // A context and a completion are filled in only when nothing was reported. For
            // example, a stop by the pause input leaves completion unspecified, so
            // DetermineSuccessState decides it; the base version returns false, which gives
            // Incomplete.
            if (gameResult.stopContext == GameResult.StopContext.Unspecified)
            {
                gameResult.stopContext = GameResult.StopContext.Unknown;
            }
            
            if (gameResult.completionState == GameResult.Completion.Unspecified)
            {
                gameResult.SetCompletion(DetermineSuccessState());
            }

            // End game
            try
            {
                State = GameState.Ending;
                // onWin fires before OnGameEnd, so win listeners run before onEnd listeners and
                // before the crosshair and input guide context are removed.
                if (DidWinGame)
                {
                    onWin.Invoke();
                }
                OnGameEnd();
            }
            catch (Exception exc)
            {
                Debug.LogException(exc);
            }

            // Outro
            State = GameState.Outro;
            yield return StartCoroutine(GameOutro());

            // Game termination
            try
            {
                State = GameState.Terminating;
                OnGameTerminate();
            }
            catch (Exception exc)
            {
                Debug.LogException(exc);
            }
            finally
            {
                // In finally, so cleanup still runs if OnGameTerminate throws.
                Terminate();
            }
        }

        /// <summary>
        /// Loads the intro prefab from Resources and asks the screen space effect manager for its
        /// instance; any failure along that chain is logged, and the minigame goes on without the
        /// effect.
        /// </summary>
        public static void CreateScreenEffect(WorldMinigameIntroProperties screenIntroProperties)
        {
            try
            {
                var screenEffectPrefab = Resources.Load<GameObject>("UI/World Minigame Intro");
                var screenEffect = ScreenSpaceEffectManager.FindScreenSpaceEffect(screenEffectPrefab);
                var worldMinigameIntro = screenEffect.GetComponent<WorldMinigameIntroScreenEffect>();
                worldMinigameIntro.PlayWithProperties(screenIntroProperties);
            }
            catch (Exception exc)
            {
                Debug.LogException(exc);
            }
        }
        
        /// <summary>
        /// The four ref values carry smoothing state between frames and belong to UpdateCamera;
        /// elastic and crosshair modes share the same xVelocity and yVelocity.
        /// </summary>
        private void ProcessAim(ref Vector2 mouseHistory, ref Vector2 mouseVelocity, ref float xVelocity,
            ref float yVelocity)
        {
            // reading the input from the action map for mouse position
            var mouseLook = player.GetAxis2D("LookHMouse", "LookVMouse");

            // reading the input from the action map for the right thumbstick on the gamepad
            var rightStick = Vector2.ClampMagnitude(player.GetAxis2D("LookH", "LookV"), 1);
            var sens = Preferences.Current.player.LookSensitivity;
            
            switch (aimMode)
            {
                case AimMode.Fixed:
                {
                    // Fixed and Elastic frame through the composer only, so any aim extension left
                    // from another mode is removed first.
                    RemoveAimExtension();
                    SetComposerValues(.5f, .5f);
                    break;
                }
                case AimMode.Elastic:
                {
                    RemoveAimExtension();
                    // Influences the mouse input, slightly smooths the mouse values when they're sharp changes but also draws it back in the background to zero
                    mouseHistory = Vector2.SmoothDamp(mouseHistory, Vector2.zero, ref mouseVelocity, .135f);
                    mouseHistory += mouseLook;
                
                    // Adds the current mouse position with the previous positions and multiplies them by maxDistance and a constant scalar
                    var hValue = -Mathf.Clamp(AbsMax(rightStick.x * elasticMaxDistance, mouseHistory.x * elasticMaxDistance * mouseLookScalar), -elasticMaxDistance, elasticMaxDistance) + .5f;
                    var vValue =  Mathf.Clamp(AbsMax(rightStick.y * elasticMaxDistance, mouseHistory.y * elasticMaxDistance * mouseLookScalar), -elasticMaxDistance, elasticMaxDistance) + .5f;

                    // Get the composer values so we can smooth them
                    var composerValues = GetComposerValues();

                    // Smoothing towards the target values
                    composerValues.x = MathExtensions.SmoothDamp(composerValues.x, hValue, ref xVelocity, lookSmoothTime); 
                    composerValues.y = MathExtensions.SmoothDamp(composerValues.y, vValue, ref yVelocity, lookSmoothTime); 

                    // Assigning the final value to the current composer
                    SetComposerValues(composerValues.x, composerValues.y);
                    break;
                }
                case AimMode.ClampedAim:
                {
                    var aimExtension = GetAimExtension();
                    // Vertical input is inverted before it is added to the angle.
                    mouseLook.y *= -1f;
                    rightStick.y *= -1f;
                    
                    var angle = aimExtension.angle;
                    // Mouse deltas are added as they come each frame, while stick input is scaled
                    // by deltaTime. With sens 1 and scalar 0.2, a mouse delta of 20 adds 0.4, and
                    // a full stick over a 0.016 s frame adds 0.32.
                    angle += (mouseLook / 10.0f * sens * clampAimSensitivityScalar);
                    angle += (rightStick * 100.0f * sens * clampAimSensitivityScalar * Time.deltaTime);
                    // Clamping after accumulation keeps the stored angle within the limits, so
                    // pushing past an edge builds up no hidden travel.
                    angle.x = Mathf.Clamp(angle.x, -clampAimMaxValues.x, clampAimMaxValues.x);
                    angle.y = Mathf.Clamp(angle.y, -clampAimMaxValues.y, clampAimMaxValues.y);

                    aimExtension.angle = angle;
                    break;
                }
                case AimMode.FixedWithCrosshair:
                {
                    // The composer stays centered; only the aim extension's angle moves.
                    SetComposerValues(.5f, .5f);
                    var aimExtension = GetAimExtension();
                    
                    // Example: a crosshair distance of (0.2, 0.1) with deviation 5 targets (1,
                    // -0.5) after the y flip, and the angle eases toward it over about
                    // lookSmoothTime.
                    if (crosshair)
                    {
                        // Set a deviation from normal
                        var deviation = crosshair.DistanceFromCenter * crosshairAimDeviation;
                        deviation.y *= -1;

                        // Smooth it out
                        var angle = aimExtension.angle;
                        angle.x = MathExtensions.SmoothDamp(angle.x, deviation.x, ref xVelocity, lookSmoothTime);
                        angle.y = MathExtensions.SmoothDamp(angle.y, deviation.y, ref yVelocity, lookSmoothTime);
                        aimExtension.angle = angle;
                    }
                    else
                    {
                        // Without a crosshair the aim snaps straight back to center.
                        aimExtension.angle = Vector2.zero;
                    }
                    break;
                }
                case AimMode.Explicit:
                    break;
                default:
                {
                    // Reached only for a value outside the enum, such as an integer cast to
                    // AimMode.
                    throw new ArgumentOutOfRangeException();
                }
            }
            
            // Ensure the centered state of the crosshair accurately reflects the state of the camera
            if (crosshair)
            {
                // The crosshair counts as centered only in ClampedAim.
                crosshair.IsCentered = aimMode == AimMode.ClampedAim;
            }
        }

        private void SetComposerValues(float x, float y)
        {
            if (composer)
            {
                composer.m_ScreenX = x;
                composer.m_ScreenY = y;
            }
        }

        private Vector2 GetComposerValues()
        {
            // Returns center when there is no composer, so elastic smoothing starts from the
            // middle.
            return composer != null ? new Vector2(composer.m_ScreenX, composer.m_ScreenY) : new Vector2(.5f, .5f);
        }

        private void Initialize()
        {
            // Priority 100 below makes this virtual camera take over. Terminate drops it to -100
            // and revokes the overlay block and context restriction registered here, keyed by this
            // instance.
            CurrentMinigame = this;
            
            // Set the active camera
            virtualCamera.Priority = 100;

            // Use settings menu settings
            GameOverlays.ApplyBlock(this);
            GameContext.SetRestriction(this, GameContext.RestrictContext.Minigame);
            
            // The player's field of view preference is copied onto the lens once per run; changes
            // made during play are not applied.
            if (usePlayerFovOnCamera)
            {
                virtualCamera.m_Lens.FieldOfView = Preferences.Current.player.fieldOfView;
            }

            composer = virtualCamera.GetCinemachineComponent<CinemachineComposer>();
            SetComposerValues(.5f, .5f);
        }

        protected virtual void OnGameInitialize() => onInitialize.Invoke();
        
        protected virtual IEnumerator GameIntro()
        {
            if (introDirector != null)
            {
                didIntroStop = false;
                // With wrap mode None, the director stops at the end of its timeline and raises
                // stopped, which sets didIntroStop and releases the wait below.
                introDirector.extrapolationMode = DirectorWrapMode.None;
                introDirector.Play();
                yield return new WaitUntil(() => didIntroStop);
            }
        }

        protected virtual void OnGameStart()
        {
            onStart.Invoke();
            // Replacing the result here discards any stop or completion reported during
            // initialization or the intro, so play always begins unstopped.
            gameResult = new GameResult();

            if (inputGuide)
            {
                inputGuide.AddContext();
            }
        }

        protected virtual IEnumerator GameCore()
        {
            while (!DidStopGame)
            {
                // Yields before the first update, so UpdateGame first runs on the frame after play
                // starts.
                yield return null;

                try
                {
                    UpdateGame();
                }
                catch (Exception exc)
                {
                    Debug.LogException(exc);
                }
            }
        }

        /// <summary>
        /// The locals keep smoothing state across frames for ProcessAim; aim is processed before
        /// the yield, so it already applies on the frame play starts.
        /// </summary>
        protected virtual IEnumerator UpdateCamera()
        {
            var mouseInput = Vector2.zero;
            var mouseVelocity = Vector2.zero;
            var xVelocity = 0f;
            var yVelocity = 0f;
            
            while (!DidStopGame)
            {
                ProcessAim(ref mouseInput, ref mouseVelocity, ref xVelocity, ref yVelocity);
                yield return null;
            }
        }

        protected virtual void UpdateGame()
        {
            CheckUserInputStopGame();
        }

        protected void CheckUserInputStopGame()
        {
            // Works only when cancelling is allowed; it records UserInput as the stop context and
            // leaves completion to the end-of-game step.
            if (canCancelGame && player.GetButtonDown(PauseActionId))
            {
                gameResult.StopByContext(GameResult.StopContext.UserInput);
            }
        }

        /// <summary>
        /// Helper for subclasses: reports a Local win when DetermineSuccessState is true and does
        /// nothing otherwise, so a false result does not stop the game.
        /// </summary>
        protected void EvaluateCompleteState()
        {
            if (DetermineSuccessState())
            {
                gameResult.ReportResults(true, GameResult.StopContext.Local);
            }
        }

        /// <summary>
        /// Its answer also decides the completion after a stop that recorded none.
        /// </summary>
        public virtual bool DetermineSuccessState()
        {
            return false;
        }

        protected virtual void OnGameEnd()
        {
            onEnd.Invoke();
            RemoveCrosshair();
            if (inputGuide)
            {
                inputGuide.RemoveContext();
            }
        }

        protected void AddCrosshair()
        {
            // Kept in crosshair so ProcessAim can use it; OnGameEnd destroys it.
            crosshair = MinigameCrosshair.CreateCrosshair();
        }

        protected void RemoveCrosshair()
        {
            if (crosshair)
                Destroy(crosshair.gameObject);
        }

        protected virtual IEnumerator GameOutro()
        {
            // Lowering priority lets another camera take over during the outro; Terminate sets the
            // same priority again afterwards.
            if (deprioritizeVirtualCameraInOutro)
                virtualCamera.Priority = -100;
            
            if (outroDirector != null)
            {
                didOutroStop = false;
                outroDirector.extrapolationMode = DirectorWrapMode.None;
                outroDirector.Play();
                yield return new WaitUntil(() => didOutroStop);
            }
        }

        protected virtual void OnGameTerminate() => onTerminate.Invoke();

        private void Terminate()
        {
            if (CurrentMinigame == this)
            {
                CurrentMinigame = null;
            }
            
            isInteracting = false;
            
            virtualCamera.Priority = -100;
            GameOverlays.RevokeBlock(this);
            GameContext.RemoveRestriction(this);
            
            State = GameState.Inactive;
        }

        #region Event Subscriptions

        /// <summary>
        /// Director callbacks follow the enabled state, so a director that stops while this object
        /// is disabled does not set the flags.
        /// </summary>
        private void SubscribeToDirectors()
        {
            if (introDirector)
            {
                introDirector.stopped += IntroDirectorOnStopped;
            }
            
            if (outroDirector)
            {
                outroDirector.stopped += OutroDirectorOnStopped;
            }
        }

        private void UnsubscribeFromDirectors()
        {
            if (introDirector)
            {
                introDirector.stopped -= IntroDirectorOnStopped;
            }

            if (outroDirector)
            {
                outroDirector.stopped -= OutroDirectorOnStopped;
            }
        }

        private void IntroDirectorOnStopped(PlayableDirector director) => didIntroStop = true;
        private void OutroDirectorOnStopped(PlayableDirector director) => didOutroStop = true;
        
        #endregion
        
        #region Aim Helpers

        private CinemachineAimAdjustment aimAdjustment;
        /// <summary>
        /// Created on the virtual camera's object the first time it is needed and registered as an
        /// extension; RemoveAimExtension undoes both and clears the cache, so the next call creates
        /// a new one.
        /// </summary>
        protected CinemachineAimAdjustment GetAimExtension()
        {
            if (aimAdjustment == null)
            {
                aimAdjustment = virtualCamera.gameObject.AddComponent<CinemachineAimAdjustment>();
                virtualCamera.AddExtension(aimAdjustment);
            }
            return aimAdjustment;
        }

        private void RemoveAimExtension()
        {
            if (aimAdjustment)
            {
                virtualCamera.RemoveExtension(aimAdjustment);
                Destroy(aimAdjustment);
                aimAdjustment = null;
            }
        }

        /// <summary>
        /// Returns the argument with the larger magnitude and keeps its sign; on a tie it returns
        /// b. For example, AbsMax(-0.3, 0.2) is -0.3.
        /// </summary>
        private float AbsMax(float a, float b)
        {
            float aAbs = Mathf.Abs(a);
            float bAbs = Mathf.Abs(b);
            return aAbs > bAbs ? a : b;
        }

        #endregion

        #region Game Request Exit Logic

        #region State Management

        /// <summary>
        /// Guards against double subscription, because Subscribe and Unsubscribe can each run more
        /// than once per object.
        /// </summary>
        private bool isSubscribed;

        private void Subscribe()
        {
            if (!isSubscribed)
            {
                RequestExit += OnRequestExit;
                isSubscribed = true;
            }
        }

        private void Unsubscribe()
        {
            if (isSubscribed)
            {
                RequestExit -= OnRequestExit;
                isSubscribed = false;
            }
        }

        private void OnRequestExit()
        {
            gameResult.StopByContext(GameResult.StopContext.External);
        }

        #endregion
        
        /// <summary>
        /// Starts with an empty handler, so Invoke never meets a null delegate when no minigame is
        /// subscribed.
        /// </summary>
        private static event Action RequestExit = () => {};
        /// <summary>
        /// Stops each subscribed minigame with context External; a minigame not yet playing, or
        /// already past its play loop, is not subscribed and is unaffected.
        /// </summary>
        public static void RequestExitGame()
        {
            RequestExit.Invoke();
        }

        #endregion

        #region Reporting & Results

        /// <summary>
        /// Any of its three methods sets didStop, which ends the play loop; ReportResults records
        /// both why play stopped and whether the player won.
        /// </summary>
        public class GameResult
        {
            public enum Completion
            {
                Unspecified = -1,
                Incomplete = 0,
                Complete = 1
            }

            public enum StopContext
            {
                Unknown = -2,
                Unspecified = -1,
                Internal = 0,
                Local = 1,
                External = 2,
                UserInput = 3,
            }
            
            public bool didStop;
            public Completion completionState = Completion.Unspecified;
            public StopContext stopContext = StopContext.Unspecified;

            public void ReportResults(bool didWin, StopContext context)
            {
                StopByContext(context);
                SetCompletion(didWin);
            }

            public void StopByContext(StopContext context)
            {
                didStop = true;
                stopContext = context;
            }

            public void SetCompletion(bool didWin)
            {
                didStop = true;
                completionState = didWin ? Completion.Complete : Completion.Incomplete;
            }
        }

        /// <summary>
        /// DidWinGame is true only for Complete; Unspecified and Incomplete both count as not won.
        /// </summary>
        public bool DidStopGame => gameResult.didStop;
        public bool DidWinGame => gameResult.completionState == GameResult.Completion.Complete;
        public GameState State { get; private set; }
        
        /// <summary>
        /// The tier of the current minigame's difficulty.
        /// </summary>
        public int CurrentDifficultyTier { get; set; } = 0;
        public int GameIdentifier => gameID;
        /// <summary>
        /// Read and cleared by the run, so the screen intro effect plays only while this is true.
        /// </summary>
        public bool ShouldPlayIntro { get; set; } = true;
        public enum GameState
        {
            Inactive,
            Initializing,
            Intro,
            Starting,
            Playing,
            Ending,
            Outro,
            Terminating
        }

        #endregion
    }
}
