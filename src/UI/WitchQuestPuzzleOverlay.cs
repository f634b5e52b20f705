/*
 * Runs a sliding puzzle overlay on a 15 by 15 grid. The player icon slides in the chosen direction
 * until it stops beside an obstacle, lands on the goal, or leaves the grid and is put back at the
 * start. Update reads player 0's movement axes and starts MovePlayer, which scans the cells ahead
 * and then animates the result through curve and tween coroutines that share currentPosition. The
 * isBusy flag acts as a shared lock: the intro, each move and the close outro set it, and input,
 * close requests and direction checks are refused while it is set. Closing plays an outro
 * coroutine before Close runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using LMirman.Utilities;
using LMirman.Utilities.UI;
using Rewired;
using UnityEngine;
using ActionID = RewiredConsts.ActionID;

namespace ObraNex.ENA4.UI
{
    public class WitchQuestPuzzleOverlay : OverlayInterface
    {
        /// <summary>
        /// Animator parameter hashes are computed once: the intro and finished states drive the
        /// player icon, and the outro trigger drives the outro animator.
        /// </summary>
        private static readonly int AnimOutroID = Animator.StringToHash("Outro");
        private static readonly int AnimIntroID = Animator.StringToHash("Intro");
        private static readonly int AnimFinishedID = Animator.StringToHash("Finished");

        [Header("Components")]
        [SerializeField, NaughtyAttributes.Required]
        private RectTransform mapRect = null;

        [SerializeField, NaughtyAttributes.Required]
        private GameObject templateGoal = null;

        [SerializeField, NaughtyAttributes.Required]
        private GameObject templatePlayer = null;

        [SerializeField, NaughtyAttributes.Required]
        private GameObject templateObstacle;

        [SerializeField, NaughtyAttributes.Required]
        private GameObject templateObstacleShipDesign;

        [Header("Mechanics")]
        [SerializeField, Range(0f, 100f)]
        private float speed = 15f;

        [SerializeField, Range(0f, 250f)]
        private float acceleration = 15f;

        [Header("Visuals")]
        [SerializeField]
        private AnimationCurve startMoveCurve;

        [SerializeField]
        private AnimationCurve endMoveCurve;

        [SerializeField]
        private AnimationCurve invalidMoveCurve;

        [SerializeField, NaughtyAttributes.Required]
        private DOTweenAnimation endMoveTween;

        [SerializeField, NaughtyAttributes.Required]
        private DOTweenAnimation resetPlayerTween;

        [SerializeField, NaughtyAttributes.Required]
        private GameObject outroObject;

        [SerializeField]
        private Animator outroAnimator;

        private bool hasPlayerFailed = false;
        private RectTransform playerRect;
        private Animator playerAnimator;
        private RectTransform goalRect;
        private DOTweenAnimation goalAnimation;
        /// <summary>
        /// For each design, this holds the index of the next pooled obstacle to reuse during one
        /// layout pass. LayoutStaticElements resets it to zero at the start of each pass.
        /// </summary>
        private readonly Dictionary<ObstacleDesign, int> obstacleRectIterator = new Dictionary<ObstacleDesign, int>();
        /// <summary>
        /// Obstacle RectTransforms created so far, grouped by design; they are reused across
        /// layouts and the pools only grow.
        /// </summary>
        private readonly Dictionary<ObstacleDesign, List<RectTransform>> obstacleRects = new Dictionary<ObstacleDesign, List<RectTransform>>();

        /// <summary>
        /// Grid cells that block movement, keyed by cell so each cell holds at most one obstacle. x
        /// grows to the right and y grows upward, matching Vector2Int.up for Direction.Up.
        /// </summary>
        private readonly Dictionary<Vector2Int, ObstacleDesign> obstacles = new Dictionary<Vector2Int, ObstacleDesign>
        {
            {new Vector2Int(3, 1), ObstacleDesign.Standard},
            {new Vector2Int(8, 1), ObstacleDesign.Standard},
            {new Vector2Int(4, 2), ObstacleDesign.Ship},
            {new Vector2Int(12, 2), ObstacleDesign.Standard},
            {new Vector2Int(6, 3), ObstacleDesign.Standard},
            {new Vector2Int(2, 4), ObstacleDesign.Standard},
            {new Vector2Int(9, 4), ObstacleDesign.Standard},
            {new Vector2Int(7, 5), ObstacleDesign.Standard},
            {new Vector2Int(13, 6), ObstacleDesign.Standard},
            {new Vector2Int(4, 6), ObstacleDesign.Standard},
            {new Vector2Int(1, 8), ObstacleDesign.Standard},
            {new Vector2Int(11, 9), ObstacleDesign.Standard},
            {new Vector2Int(7, 10), ObstacleDesign.Standard},
            {new Vector2Int(2, 11), ObstacleDesign.Standard},
            {new Vector2Int(10, 11), ObstacleDesign.Standard},
            {new Vector2Int(5, 12), ObstacleDesign.Standard},
            {new Vector2Int(9, 13), ObstacleDesign.Standard},
        };

        private readonly Vector2Int startPosition = new Vector2Int(7, 12);
        private readonly Vector2Int goalPosition = new Vector2Int(4, 5);

        /// <summary>
        /// Inclusive minimum and maximum cell index for each axis; 0 to 14 matches the 15 cells
        /// counted below.
        /// </summary>
        private readonly Vector2Int horizontalBounds = new Vector2Int(0, 14);
        private readonly Vector2Int verticalBounds = new Vector2Int(0, 14);

        private const int HorizontalCount = 15;
        private const int VerticalCount = 15;

        private float HorizontalSize => mapRect.rect.width;
        private float VerticalSize => mapRect.rect.height;
        private Vector2 MapSize => mapRect.rect.size;
        /// <summary>
        /// Cell size follows the live map rect, so grid positions are converted using the map's
        /// current size each time.
        /// </summary>
        private Vector2 CellSize => new Vector2(HorizontalSize / HorizontalCount, VerticalSize / VerticalCount);

        /// <summary>
        /// The player's settled cell. Tweens animate relative to it, and only TweenMove and
        /// MovePlayerToStart change it.
        /// </summary>
        private Vector2Int currentPosition;
        private LetterboxFilter.FitParameters fitParameters;

        // Limit the ability to input while animating
        private Direction lastDirection = Direction.None;
        /// <summary>
        /// Besides blocking input, isBusy makes RequestClose and CloseOutro refuse to start, so a
        /// move, the intro and the outro cannot overlap.
        /// </summary>
        private bool isBusy = false;

        protected override void Awake()
        {
            base.Awake();

            // Spawn the player icon
            GameObject playerInstance = Instantiate(templatePlayer, mapRect);
            playerRect = playerInstance.GetComponent<RectTransform>();
            playerAnimator = playerInstance.GetComponent<Animator>();

            // Spawn the goal icon
            GameObject goalInstance = Instantiate(templateGoal, mapRect);
            goalRect = goalInstance.GetComponent<RectTransform>();
            goalAnimation = goalRect.GetComponentInChildren<DOTweenAnimation>();

            // Convert the hex code to a color
            Color backgroundColor;
            // If the hex string fails to parse, an explicit RGB fallback is used, so fitParameters
            // always receives a color.
            if (!ColorUtility.TryParseHtmlString("#2e3037", out backgroundColor))
            {
                backgroundColor = new Color(0.1843f, 0.196f, 0.2196f);
            }

            // A 16:9 letterbox fit owned by this overlay: Open applies it, and Close clears it by
            // passing this as the owner.
            fitParameters = new LetterboxFilter.FitParameters(
                16, 9,
                LetterboxFilter.FitMode.UseHorizontals,
                backgroundColor,
                0, 0,
                this);
        }

        private void Update()
        {
            if (IsOpen && !isBusy)
            {
                // Get the directional input
                Vector2 input = ReInput.players.GetPlayer(0).GetAxis2D(ActionID.MoveH, ActionID.MoveV).normalized;
                // The input is normalized before it is classified. A coroutine is started on every
                // idle frame, but MovePlayer returns at once for Direction.None, so nothing
                // happens without input.
                Direction direction = GetDirectionFromVector(input);

                // Try to move the player
                StartCoroutine(MovePlayer(direction));
            }
        }

        /// <summary>
        /// Events start with empty handlers so they can be raised without a null check. The static
        /// events are shared by every overlay instance.
        /// </summary>
        public event Action<Direction> PlayerMoveStart = direction => { };
        public event Action PlayerMoveStop = () => { };
        public event Action PlayerHitObstacle = () => { };
        public event Action PlayerReachedGoal = () => { };
        public event Action OverlayClosing = () => { };

        public static event Action PuzzleReset = delegate { };
        public static event Action PuzzleSolved = delegate { };

        public static event Action OverlayOpened = delegate { };
        public static event Action OverlayClosed = delegate { };

        public override void Open()
        {
            base.Open();

            // Move the player back to its start position
            MovePlayerToStart();
            resetPlayerTween.DORestart();

            // Layout the map
            LayoutStaticElements();

            OverlayOpened();

            outroObject.SetActive(false);
            // Rebind resets the outro animator, so the next close plays the outro from its
            // beginning.
            outroAnimator.Rebind();

            LetterboxFilter.SetFit(fitParameters);

            // isBusy stays set for 1.75 seconds after opening, so moves and close requests made
            // during that window are refused.
            StartCoroutine(StartAnimIntroIdle());

            IEnumerator StartAnimIntroIdle()
            {
                try
                {
                    // Wait for the resetting player to return to the start, so that it can't be moved
                    isBusy = true;
                    playerAnimator.SetTrigger(AnimIntroID);

                    yield return Yielders.WaitForSeconds(1.75f);
                }
                finally
                {
                    isBusy = false;
                }
            }
        }

        /// <summary>
        /// Always returns false. When not busy it starts CloseOutro, which calls Close itself once
        /// the outro has played.
        /// </summary>
        public override bool RequestClose()
        {
            // Don't allow closing while animating
            if (isBusy)
            {
                return false;
            }

            // Do not instantly close, instead perform close outro animation
            StartCoroutine(CloseOutro());

            return false;
        }

        public override void Close()
        {
            base.Close();

            OverlayClosed();

            LetterboxFilter.ClearFit(this);
        }

        /// <summary>
        /// Besides the busy check, moves must alternate axes: after a completed horizontal slide
        /// only Up or Down is accepted, and the reverse holds for vertical slides. After a reset
        /// lastDirection is None, so the first move may go any way.
        /// </summary>
        public bool GetDirectionValid(Direction direction)
        {
            if (isBusy)
            {
                return false;
            }

            switch (lastDirection)
            {
                case Direction.Left:
                case Direction.Right:
                    return direction != Direction.Left && direction != Direction.Right;
                case Direction.Up:
                case Direction.Down:
                    return direction != Direction.Up && direction != Direction.Down;
                case Direction.None:
                default:
                    return true;
            }
        }

        /// <summary>
        /// MovePlayer also runs this after the goal is reached. Because it exits when isBusy is
        /// set, that caller clears the flag first. The 0.9 second wait gives the outro animator
        /// time to play before Close.
        /// </summary>
        private IEnumerator CloseOutro()
        {
            // Don't clash with state changes
            if (isBusy)
            {
                yield break;
            }

            // Disable input
            isBusy = true;
            outroObject.SetActive(true);
            outroAnimator.SetTrigger(AnimOutroID);

            OverlayClosing();

            yield return new WaitForSeconds(0.9f);

            // Close the overlay
            isBusy = false;
            Close();
        }

        /// <summary>
        /// Walks one cell at a time from currentPosition and stops at the first cell that is off
        /// the grid, an obstacle or the goal. From the start (7,12), moving Down checks (7,11) and
        /// then (7,10), an obstacle, so the player slides to (7,11). Moving Up passes (7,13) and
        /// (7,14) and leaves the grid at (7,15). Once the player sits on the goal, every input is
        /// ignored.
        /// </summary>
        private IEnumerator MovePlayer(Direction direction)
        {
            // Early exit if no input is provided
            if (direction == Direction.None || goalPosition == currentPosition)
            {
                yield break;
            }

            // Early exit if the player input is not valid
            if (!GetDirectionValid(direction))
            {
                yield break;
            }

            PlayerMoveStart(direction);

            // Static elements are laid out again before each move, so they follow any change in
            // the map rect's size.
            LayoutStaticElements();

            try
            {
                // Lock the user input
                isBusy = true;

                // Get the direction vector from directional input
                Vector2Int currentPlayerPosition = currentPosition;
                Vector2Int userInputDirection = GetVectorFromDirection(direction);
                // Fifteen steps are enough: from any cell between 0 and 14, fifteen single steps
                // along one axis always pass an edge, so the loop ends in one of its branches.
                int safetyThreshold = Mathf.Max(HorizontalCount, VerticalCount);
                while (safetyThreshold > 0)
                {
                    safetyThreshold--;

                    // Move the player along the grid
                    currentPlayerPosition += userInputDirection;

                    if (IsPositionOutOfBounds(currentPlayerPosition.x, horizontalBounds) ||
                        IsPositionOutOfBounds(currentPlayerPosition.y, verticalBounds))
                    {
                        // Prevent directional input until the player hits an obstacle
                        lastDirection = direction;

                        // Move the player off the grid a bit
                        Vector2Int destination = currentPlayerPosition + userInputDirection * 2;
                        // The slide carries on two cells past the first off-grid cell. Then the
                        // player snaps back to the start and PuzzleReset is raised;
                        // MovePlayerToStart also clears lastDirection.
                        yield return TweenBreakMove(userInputDirection, destination);

                        PlayerMoveStop();
                        MovePlayerToStart();
                        resetPlayerTween.DORestart();
                        PuzzleReset();

                        yield return new WaitForSeconds(0.2f);
                        break;
                    }

                    if (obstacles.ContainsKey(currentPlayerPosition))
                    {
                        // Obstacle hit, so move the player back to last position
                        Vector2Int destination = currentPlayerPosition - userInputDirection;

                        // An obstacle right next to the player gives a destination equal to the
                        // current cell. That case only plays the invalid-move curve and leaves
                        // lastDirection unchanged, so the same axis stays usable.
                        if (destination == currentPosition)
                        {
                            // If the position is the last valid position (player would not move, be an invalid move) play the invalid move
                            yield return TweenAlongAnimationCurve(invalidMoveCurve, userInputDirection);
                            PlayerMoveStop();
                            break;
                        }

                        // Prevent directional input until the player hits an obstacle
                        lastDirection = direction;

                        // Successful move to an obstacle
                        yield return TweenBreakMove(userInputDirection, destination);
                        PlayerMoveStop();
                        PlayerHitObstacle();

                        // Play shake animation
                        Vibration.PlayVibration(0.15f, 0.1f);
                        // TweenMove has already updated currentPosition, so the end curve plays
                        // along the same direction from the new cell.
                        yield return TweenAlongAnimationCurve(endMoveCurve, userInputDirection);
                        endMoveTween.DORestart();

                        break;
                    }

                    if (goalPosition == currentPlayerPosition)
                    {
                        // Prevent directional input until the player hits an obstacle
                        lastDirection = direction;

                        goalAnimation.DORestart();

                        // Goal hit, so move onto its position
                        yield return TweenBreakMove(userInputDirection, goalPosition);
                        playerAnimator.SetBool(AnimFinishedID, true);
                        PlayerMoveStop();
                        PlayerReachedGoal();

                        yield return new WaitForSeconds(1f);

                        PuzzleSolved();

                        // isBusy must be cleared before CloseOutro, which returns at once while
                        // busy; CloseOutro then sets the flag again for the outro.
                        isBusy = false;
                        yield return CloseOutro();

                        yield break;
                    }
                }
            }
            finally
            {
                // Whichever branch ran, the player is snapped to currentPosition and input is
                // unlocked. This also removes any offset left by a curve.
                LayoutPlayerImmediate();
                isBusy = false;
            }
        }

        private void MovePlayerToStart()
        {
            currentPosition = startPosition;
            lastDirection = Direction.None;

            LayoutPlayerImmediate();
        }

        private void LayoutStaticElements()
        {
            // Layout the goal immediately
            goalRect.anchoredPosition = GetAnchorFromGridPosition(goalPosition);

            // Set up and layout obstacles
            foreach (ObstacleDesign design in Enum.GetValues(typeof(ObstacleDesign)))
            {
                // Each design's index is reset on every pass, so existing instances are reused
                // from index zero instead of being created again.
                obstacleRectIterator[design] = 0;

                if (!obstacleRects.ContainsKey(design))
                {
                    obstacleRects.Add(design, new List<RectTransform>());
                }
            }
            foreach (var obstacle in obstacles)
            {
                RectTransform GetElement(ObstacleDesign design)
                {
                    int count = obstacleRectIterator[design];
                    obstacleRectIterator[design]++;

                    List<RectTransform> elements = obstacleRects[design];

                    // A new instance is created under mapRect and added to the pool only when a
                    // design has more obstacles than pooled instances. An unknown design throws.
                    if (count < elements.Count)
                    {
                        return elements[count];
                    }

                    // Temporary object reference for cleanliness, not sure if its necessary
                    GameObject instance;
                    switch (design)
                    {
                        case ObstacleDesign.Standard:
                            instance = Instantiate(templateObstacle, mapRect);
                            break;
                        case ObstacleDesign.Ship:
                            instance = Instantiate(templateObstacleShipDesign, mapRect);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(design), design, null);
                    }
                    RectTransform element = instance.GetComponent<RectTransform>();
                    elements.Add(element);

                    return element;
                }

                RectTransform newObstacle = GetElement(obstacle.Value);
                newObstacle.anchoredPosition = GetAnchorFromGridPosition(obstacle.Key);
            }
        }

        private void LayoutPlayerImmediate()
        {
            playerRect.anchoredPosition = GetAnchorFromGridPosition(currentPosition);
            // Moving the player to the last sibling draws it above the goal and obstacles, which
            // are instantiated after it under mapRect.
            playerRect.SetAsLastSibling();
        }

        private static Vector2Int GetVectorFromDirection(Direction direction)
        {
            switch (direction)
            {
                case Direction.Up:
                    return Vector2Int.up;
                case Direction.Down:
                    return Vector2Int.down;
                case Direction.Left:
                    return Vector2Int.left;
                case Direction.Right:
                    return Vector2Int.right;
                case Direction.None:
                default:
                    return Vector2Int.zero;
            }
        }

        private static Direction GetDirectionFromVector(Vector2 input)
        {
            Vector2 absInput = new Vector2(Mathf.Abs(input.x), Mathf.Abs(input.y));
            // An axis counts only if its magnitude exceeds 0.8 and is larger than the other axis.
            // (0.9, 0.44) gives Right, while a diagonal (0.707, 0.707) passes neither test and
            // gives None.
            if (absInput.x > 0.8f &&
                absInput.x > absInput.y)
            {
                return input.x < 0 ? Direction.Left : Direction.Right;
            }

            if (absInput.y > 0.8f &&
                absInput.y > absInput.x)
            {
                return input.y < 0 ? Direction.Down : Direction.Up;
            }

            return Direction.None;
        }

        private Vector2 GetAnchorFromGridPosition(Vector2 vector)
        {
            // Maps a cell to an anchored position centered on the map. With a 300 by 300 map,
            // cells are 20 units wide, so (0,0) becomes 0 + 10 − 150 = −140 and (14,14) becomes
            // 280 + 10 − 150 = 140. Fractional cells are accepted, so tweens can place the player
            // between cells.
            return new Vector2(vector.x * CellSize.x, vector.y * CellSize.y) + CellSize / 2 - MapSize / 2;
        }

        private static bool IsPositionOutOfBounds(int position, Vector2Int bounds)
        {
            return position < bounds.x || position > bounds.y;
        }

        private IEnumerator TweenAlongAnimationCurve(AnimationCurve animationCurve, Vector2 animationDirection)
        {
            if (animationCurve == null || animationCurve.length == 0)
            {
                yield break;
            }

            float curveDuration = 0;

            animationDirection.Normalize();

            // The curve plays until the time of its last key. Its value is an offset in cells
            // along the normalized direction from currentPosition. The final snap means a curve
            // that does not end at zero still leaves no offset.
            while (curveDuration < animationCurve.keys[animationCurve.length - 1].time)
            {
                curveDuration += Time.deltaTime;

                // Start and end animation with deltas so that the nature of the animation curve stays consistent
                Vector2 currentGridPosition = animationDirection * animationCurve.Evaluate(curveDuration);
                playerRect.anchoredPosition = GetAnchorFromGridPosition(currentPosition + currentGridPosition);

                yield return null;
            }

            LayoutPlayerImmediate();
        }

        private IEnumerator TweenBreakMove(Vector2Int gridDirection, Vector2Int gridDestination)
        {
            // The start curve plays in place first. Then TweenMove carries the player to the
            // destination and sets currentPosition when it arrives.
            yield return TweenAlongAnimationCurve(startMoveCurve, gridDirection);

            yield return StartCoroutine(TweenMove(gridDestination, 1));
        }

        private IEnumerator TweenMove(Vector2Int gridDestination, float speedScalar)
        {
            // Speed is in cells per second and grows by acceleration every second; with the
            // defaults it starts at 15 and rises by 15 each second. The loop stops within 0.01
            // cells and then snaps to the exact anchor.
            float currentSpeed = speed * speedScalar;
            Vector2 anchorDestination = GetAnchorFromGridPosition(gridDestination);
            Vector2 currentGridPosition = currentPosition;

            while (Vector2.Distance(currentGridPosition, gridDestination) > 0.01f)
            {
                currentGridPosition = Vector2.MoveTowards(currentGridPosition, gridDestination,
                    currentSpeed * Time.deltaTime);

                playerRect.anchoredPosition = GetAnchorFromGridPosition(currentGridPosition);

                currentSpeed += Time.deltaTime * acceleration;
                yield return null;
            }

            currentPosition = gridDestination;
            playerRect.anchoredPosition = anchorDestination;
        }

        public enum Direction { None, Up, Down, Left, Right }

        private enum ObstacleDesign
        {
            Standard,
            Ship
        }
    }
}
