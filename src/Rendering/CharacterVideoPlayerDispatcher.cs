/*
 * Every half second, this refreshes the camera distance of each tracked character video player and
 * sorts them nearest first. Walking that list, it lets at most five players within their play
 * distance run, pauses the rest, and stops those beyond their stop distance. The dispatcher object
 * is created on demand by the first TrackVideoPlayer call and kept across scene loads. The tracked
 * list is static and is kept up to date by the players' OnEnable and OnDisable.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObraNex.ENA4.Rendering
{
    /// Handles updating only players within a certain range of the camera and close to the camera to try and have
    /// some save on performance while looking at a large crowd of characters
    public class CharacterVideoPlayerDispatcher : MonoBehaviour
    {
        /// <summary>
        /// Seconds between scheduling passes.
        /// </summary>
        private const float UpdateRate = 0.5f;
        private const int ActivePlayerLimit = 5;
        /// <summary>
        /// Lowest stop radius. Bands whose play distance plus 5 is larger use that value instead.
        /// </summary>
        private const float StopPlayerDistance = 60f;

        private static CharacterVideoPlayerDispatcher dispatcher;

        private readonly static List<CharacterVideoPlayer> TrackedPlayers
            = new List<CharacterVideoPlayer>();

        private float updateTimer;

        private void Update()
        {
            updateTimer -= Time.deltaTime;
            if (updateTimer <= 0)
            {
                updateTimer = UpdateRate;

                for (int i = 0; i < TrackedPlayers.Count; i++)
                {
                    TrackedPlayers[i].UpdateDistance();
                }

                TrackedPlayers.Sort();
                int playerLimit = ActivePlayerLimit;

                for (int i = 0; i < TrackedPlayers.Count; i++)
                {
                    CharacterVideoPlayer player = TrackedPlayers[i];
                    CharacterVideoPlayer.VideoState desiredState;

                    float playDistance = player.GetPlayDistance();
                    // The gap between play and stop radii is where players pause. Standard plays
                    // under 30, pauses from 30 to 60 and stops beyond 60, while VeryFar plays
                    // under 60, pauses up to 65 and stops beyond that.
                    float stopDistance = Mathf.Max(StopPlayerDistance, playDistance + 5);
                    bool shouldPlay = player.LastDistanceFromCamera < playDistance;
                    bool shouldHide = player.LastDistanceFromCamera > stopDistance;
                    // The list is sorted, so the limit goes to the nearest qualifying players. A
                    // sixth player in range is paused even though it is within its play distance.
                    if (shouldPlay && (playerLimit > 0))
                    {
                        playerLimit--;
                        desiredState = CharacterVideoPlayer.VideoState.Playing;
                    }
                    else
                    {
                        desiredState = shouldHide
                            ? CharacterVideoPlayer.VideoState.Stopped
                            : CharacterVideoPlayer.VideoState.Paused;
                    }

                    player.SetDesiredState(desiredState);
                }
            }
        }

        public static void TrackVideoPlayer(CharacterVideoPlayer player)
        {
            if (dispatcher == null)
            {
                // Hidden from the hierarchy and kept across scene loads, so scheduling continues
                // when scenes change.
                var go = new GameObject("Character Video Player Dispatcher") {hideFlags = HideFlags.HideInHierarchy};
                DontDestroyOnLoad(go);
                dispatcher = go.AddComponent<CharacterVideoPlayerDispatcher>();
            }

            // Duplicate registrations are ignored, so the same player never has two entries.
            if (!TrackedPlayers.Contains(player))
            {
                TrackedPlayers.Add(player);
            }
        }

        public static void UntrackVideoPlayer(CharacterVideoPlayer player)
        {
            if (TrackedPlayers.Contains(player))
            {
                TrackedPlayers.Remove(player);
            }
        }
    }
}
