/*
 * Runs a maze of generated rooms in which the player must pass through a set number of correct
 * exits. The goal sequence and the obstacle picks each come from a System.Random seeded from the
 * save file's hash under its own key. Each time a new room is entered, three neighbouring rooms
 * are built around it and older rooms are torn down. PurgeEventRoom reports entries back through
 * RoomEntered, which grades the move, advances the goal queue and sets hints on the gates. An FMOD
 * whistle cue glides toward the goal room each frame, and the last correct room ends the event
 * through Finish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

namespace ObraNex.ENA4.Locations
{
    public class PurgeEventDirector : MonoBehaviour
    {
        [Header("Generation")]
        [SerializeField] private GameObject roomTemplate;
        [SerializeField] private GameObject[] obstacleTemplates;
        [SerializeField] private float roomScale = 13f;
        [Header("AudioCue")]
        [SerializeField] private EventReference purgeWhistleEventRef;
        [SerializeField] private EventReference goodDoorEnterEventRef;
        [SerializeField] private EventReference badDoorEnterNoStreakEventRef;
        [SerializeField] private EventReference streakBrokenEventRef;
        [Header("Grading")]
        [SerializeField] private float doorOpenDelay = 0.2f;
        [Range(1, 16)]
        [SerializeField] private int correctGoal = 6;
        [Header("Completion")]
        [SerializeField] private UnityEvent onEndFishReached;
        [SerializeField] private SceneChanger sceneChanger;

        private Vector3 audioCuePosition = Vector3.zero;
        private FMOD.Studio.EventInstance audioCueInstance;
        private System.Random roomRandomizer;

        private RoomSet currentSet;
        private RoomSet previousSet;
        public PurgeEventRoom CurrentRoom { get; private set; }
        private PurgeDirection goal;
        private bool hasStarted;
        private readonly Queue<PurgeDirection> upcomingGoals = new Queue<PurgeDirection>();
        private const string PurgeEventPlayedKey = "PurgeEventPlayed";

        private void Awake()
        {
            roomRandomizer = new System.Random(SaveRandomizer.GetRandomSeed(
                SaveRandomizerHashes.GetHashByType(SaveRandomizerHashes.HashType.SaveFile),
                "purge_rooms"));
            System.Random goalsRandomizer = new System.Random(SaveRandomizer.GetRandomSeed(
                SaveRandomizerHashes.GetHashByType(SaveRandomizerHashes.HashType.SaveFile),
                "purge_goals"));
            
            // The goal list always begins with Forward, and each next goal is one of the two
            // directions other than the current one, so a goal never repeats back to back; with
            // correctGoal 6 the queue holds six goals, for example Forward, Left, Forward, Right,
            // Left, Right.
            PurgeDirection current = PurgeDirection.Forward;
            upcomingGoals.Enqueue(current);
            
            for (int i = 1; i < correctGoal; i++)
            {
                bool splitLeft = goalsRandomizer.NextRange(0f, 1f) >= 0.5f;
                current = current switch
                {
                    PurgeDirection.Forward => splitLeft ? PurgeDirection.Left : PurgeDirection.Right,
                    PurgeDirection.Left => splitLeft ? PurgeDirection.Right : PurgeDirection.Forward,
                    PurgeDirection.Right => splitLeft ? PurgeDirection.Forward : PurgeDirection.Left,
                    _ => throw new ArgumentOutOfRangeException()
                };
                upcomingGoals.Enqueue(current);
            }
        }

        void Start()
        {
            SaveFile.CurrentSave.SetStruct(DataType.Generic, PurgeEventPlayedKey, true);
            
            // The first room sits at the origin facing forward, and the first goal is dequeued
            // before SetCurrentRoom, so the queue count that GenerateRoom reads is already one
            // less.
            PurgeEventRoom room = Instantiate(roomTemplate, Vector3.zero, Quaternion.LookRotation(Vector3.forward)).GetComponent<PurgeEventRoom>();
            goal = DequeueGoal();
            
            SetCurrentRoom(room);
            // The whistle instance is created here but is only started by the first GradeRoom
            // call.
            audioCueInstance = RuntimeManager.CreateInstance(purgeWhistleEventRef);
        }

        public void SetCurrentRoom(PurgeEventRoom room)
        {
            // The final flag is set when no goals remain queued, which is true while the last goal
            // is the current one.
            void SetGateValues(PurgeDirection direction)
            {
                if (direction == goal)
                {
                    CurrentRoom.SetCorrectGateValues(direction, upcomingGoals.Count <= 0);
                }
                else
                {
                    CurrentRoom.SetWrongGateValues(direction);
                }
            }
            
            if (CurrentRoom == room) return;
            
            PurgeEventRoom lastRoom = CurrentRoom;
            CurrentRoom = room;
            // The new room is locked first and opens its three exits only after doorOpenDelay and
            // once no cutscene is running.
            room.SetGameplayState(PurgeEventRoom.State.Locked);
            StartCoroutine(OpenRoomAfterDelay(room, PurgeEventRoom.State.ExitOpen, doorOpenDelay));

            // Each neighbour is placed roomScale units from the room's centre along the given axis
            // and rotated to face along that axis.
            PurgeEventRoom forwardRoom = GenerateRoom(room.transform.position, -room.transform.right);
            PurgeEventRoom leftRoom = GenerateRoom(room.transform.position, room.transform.forward);
            PurgeEventRoom rightRoom = GenerateRoom(room.transform.position, room.transform.right);

            forwardRoom.SetGameplayState(PurgeEventRoom.State.EntranceOpen);
            leftRoom.SetGameplayState(PurgeEventRoom.State.EntranceOpen);
            rightRoom.SetGameplayState(PurgeEventRoom.State.EntranceOpen);
            
            // Trace: starting in R0 and entering R1 and then R2, the call for R1 finds no previous
            // set, and the call for R2 destroys the set built around R0 except R1, the room just
            // left, so R0 and R1's two unused siblings are removed.
            CleanOldRoomSet(lastRoom);
            previousSet = currentSet;
            currentSet = new RoomSet(leftRoom, forwardRoom, rightRoom, room);

            // Gate hints stay off until the first GradeRoom has run.
            if (hasStarted)
            {
                SetGateValues(PurgeDirection.Left);
                SetGateValues(PurgeDirection.Forward);
                SetGateValues(PurgeDirection.Right);
            }
        }

        private void Update()
        {
            // When goal is Null after the last correct room, or has no entry, the cue target falls
            // back to the world origin; the cue eases toward its target at rate 3 rather than
            // jumping.
            PurgeEventRoom goalRoom = currentSet.Lookup.GetValueOrDefault(goal);
            Vector3 goalPosition = goalRoom != null ? goalRoom.transform.position : Vector3.zero;
            audioCuePosition = MathExtensions.ExponentialDecay(audioCuePosition, goalPosition, 3f, Time.deltaTime);
            
            audioCueInstance.set3DAttributes(audioCuePosition.To3DAttributes());
        }

        private void CleanOldRoomSet(PurgeEventRoom lastRoom)
        {
            if (previousSet == null) return;
            foreach (var r in previousSet.Lookup.Values)
            {
                if (r != lastRoom)
                {
                    Destroy(r.gameObject);
                }
            }
        }

        private IEnumerator OpenRoomAfterDelay(PurgeEventRoom room, PurgeEventRoom.State state, float delay)
        {
            yield return new WaitForSeconds(delay);
            yield return new WaitWhile(() => GameContext.InCutscene);
            
            room.SetGameplayState(state);
        }
        
        private PurgeEventRoom GenerateRoom(Vector3 position, Vector3 direction)
        {
            Vector3 roomPosition = position + direction * roomScale;
            Quaternion rotation = Quaternion.LookRotation(direction);
            
            PurgeEventRoom room = Instantiate(roomTemplate, roomPosition, rotation).GetComponent<PurgeEventRoom>();

            // Obstacles are placed only while at least two goals are still queued, so rooms built
            // for the last two goals stay empty; each other room gets one random template turned
            // by 0, 90, 180 or 270 degrees.
            if (obstacleTemplates.Length > 0 && upcomingGoals.Count >= 2)
            {
                int obstacleRandom = roomRandomizer.Next(0, obstacleTemplates.Length);
                GameObject obstacleGameObject = obstacleTemplates[obstacleRandom];
                GameObject obstacle = Instantiate(obstacleGameObject, roomPosition, rotation, room.transform);

                obstacle.transform.Rotate(Vector3.up, 90 * roomRandomizer.Next(0, 4));
            }

            return room;
        }

        public void RoomEntered(PurgeEventRoom room)
        {
            // The cue snaps to the entered room, so the glide toward the next goal starts from
            // there.
            audioCuePosition = room.transform.position;
            
            if (!currentSet.Lookup.ContainsValue(room))
            {
                Debug.LogError("Critical failure: player entered a room that is not in the current set. Teleporting them to the current room as a fail safe.");
                PlayerCore.Instance.Mover.Teleport(CurrentRoom.transform);
                return;
            }
            
            // Hints are cleared on the room being left before grading; SetCurrentRoom can then set
            // new ones.
            CurrentRoom.ClearHints();
            GradeRoom(room);

            if (goal == PurgeDirection.Null) return; // The purge is over... do not generate more rooms!
            
            // Re-entering the current room, which sits in the set under Entrance, is graded as a
            // miss and builds nothing.
            if (room != CurrentRoom)
            {
                SetCurrentRoom(room);
            }
        }

        public void EndFishReached()
        {
            onEndFishReached.Invoke();
            audioCueInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            audioCueInstance.release();
        }

        public void Finish()
        {
            sceneChanger.GoToDestination();
            
            GameContext.SetRestriction(this, GameContext.RestrictContext.Cutscene);
        }

        private PurgeDirection GetRoomDirection(PurgeEventRoom room)
        {
            foreach(var pair in currentSet.Lookup)
            {
                if (pair.Value == room)
                {
                    return pair.Key;
                }
            }
            return PurgeDirection.Null;
        }

        private void GradeRoom(PurgeEventRoom room)
        {
            PurgeDirection direction = GetRoomDirection(room);

            // Progress trace with correctGoal 6: Start takes goal 1, leaving 5; the first correct
            // room takes goal 2, leaving 4, so Progress is (6-4)/6, about 0.33; the fifth correct
            // room leaves 0 and sends 1.0; the sixth finds the queue empty and calls Finish.
            if (direction == goal)
            {
                goal = DequeueGoal();

                if (goal == PurgeDirection.Null)
                {
                    Finish();
                }
                else
                {
                    FMOD.Studio.EventInstance enterInstance = RuntimeManager.CreateInstance(goodDoorEnterEventRef);
                    enterInstance.setParameterByName("Progress", (float)(correctGoal - upcomingGoals.Count) / correctGoal);
                    enterInstance.start();
                    enterInstance.release();
                    
                    StartCoroutine(AudioCueReset());
                }
            }
            else
            {
                // Not a match
                audioCueInstance.setParameterByName("WhistleDamp", 1f, true);
                // The damp jumps to 1 while ignoring the parameter's seek speed, then is set back
                // to 0 with seek, so the whistle dips and recovers.
                audioCueInstance.setParameterByName("WhistleDamp", 0f);
            }

            // The first graded entry, right or wrong, starts the whistle.
            if (!hasStarted)
            {
                audioCueInstance.start();
                hasStarted = true;
            }
        }
        
        private IEnumerator AudioCueReset()
        {
            audioCueInstance.setParameterByName("WhistleDamp", 1f);
            yield return new WaitForSeconds(0.2f);
            audioCueInstance.setParameterByName("WhistleDamp", 0f);
        }

        /// <summary>
        /// Null marks the end of the goals, and the rest of the class reads it as the event being
        /// over.
        /// </summary>
        private PurgeDirection DequeueGoal()
        {
            return upcomingGoals.Count > 0 ? upcomingGoals.Dequeue() : PurgeDirection.Null;
        }

        private class RoomSet
        {
            public Dictionary<PurgeDirection, PurgeEventRoom> Lookup { get; }

            public RoomSet(PurgeEventRoom forward, PurgeEventRoom left, PurgeEventRoom right, PurgeEventRoom entrance)
            {
                Lookup = new Dictionary<PurgeDirection, PurgeEventRoom>
                {
                    { PurgeDirection.Forward, forward },
                    { PurgeDirection.Left, left },
                    { PurgeDirection.Right, right },
                    { PurgeDirection.Entrance, entrance }
                };
            }
        }
    }
}
