/*
 * Timeline support for the letterbox filter. A clip asset holds ratio, fit mode, inset and color.
 * When the graph is built, the asset packs these and the clip's ease durations into a
 * FitParameters value on a new behaviour. Before creating its mixer, the track copies each clip's
 * ease-in and ease-out durations onto the clip's asset, so the asset carries current values. In
 * edit mode the behaviour spawns a hidden copy of the filter prefab and turns it on and off as the
 * clip plays and pauses. In play mode it uses the filter from GetInstance and calls SetFit and
 * ClearFit. Each processed frame it loads the parameters and sets strength from the clip weight.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using static ObraNex.ENA4.UI.LetterboxFilter;

namespace ObraNex.ENA4.UI
{
    public class LetterboxFilterPlayableAsset : PlayableAsset, ITimelineClipAsset
    {
        public Vector2Int ratio = new Vector2Int(16, 9);
        public FitMode fitMode = FitMode.UseVerticals;
        public Vector2 inset = Vector2.zero;
        public Color color = Color.black;
        /// <summary>
        /// Auto-properties, so Unity does not serialize them as inspector fields;
        /// LetterboxFilterTrack.CreateTrackMixer writes them from the owning TimelineClip.
        /// </summary>
        public double EaseInDuration { get; set; }
        public double EaseOutDuration { get; set; }
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            ScriptPlayable<LetterboxFilterPlayableBehaviour> spawnPlayable = ScriptPlayable<LetterboxFilterPlayableBehaviour>.Create(graph);
            // The double ease durations are narrowed to float, and the inset vector is split into
            // separate x and y arguments alongside the playable itself.
            spawnPlayable.GetBehaviour().fitParameters = new FitParameters(ratio.x, ratio.y, fitMode, color, (float) EaseInDuration, (float) EaseOutDuration, spawnPlayable, inset.x, inset.y);
            return spawnPlayable;
        }
        /// <summary>
        /// Blending is what makes ProcessFrame see fractional weights during eases and crossfades
        /// instead of only 0 or 1.
        /// </summary>
        public ClipCaps clipCaps => ClipCaps.ClipIn | ClipCaps.SpeedMultiplier | ClipCaps.Blending;
    }

    public class LetterboxFilterPlayableBehaviour : PlayableBehaviour
    {
        /// <summary>
        /// The instance field belongs to each behaviour, so in edit mode every clip spawns its own
        /// copy. HideAndDontSave keeps that copy out of the hierarchy and out of the saved scene.
        /// </summary>
        public override void OnPlayableCreate(Playable playable)
        {
            if (!Application.isPlaying && instance == null)
            {
                GameObject prefab = Resources.Load<GameObject>("UI/Letterbox Filter");
                GameObject spawnedPrefab = UnityEngine.Object.Instantiate(prefab, Vector3.zero, Quaternion.identity);
                spawnedPrefab.hideFlags = HideFlags.HideAndDontSave;
                instance = spawnedPrefab.GetComponent<LetterboxFilter>();
                instance.ExplicitlySetAsInstance();
            }
            else if (Application.isPlaying && instance == null)
            {
                instance = GetInstance();
            }
        }
        /// <summary>
        /// An edit-mode copy is owned by this behaviour and is destroyed immediately, since Destroy
        /// is not usable outside play mode. A play-mode filter is shared, so it is only released
        /// from direction. In both cases the reference is cleared.
        /// </summary>
        public override void OnPlayableDestroy(Playable playable)
        {
            if (!Application.isPlaying && instance)
            {
                UnityEngine.Object.DestroyImmediate(instance.gameObject);
            }
            else if (Application.isPlaying && instance)
            {
                instance.IsBeingDirected = false;
            }

            instance = null;
        }
        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            if (Application.isPlaying)
            {
                SetFit(fitParameters);
            }
            else if(!Application.isPlaying && instance)
            {
                instance.gameObject.SetActive(true);
            }
        }
        public override void OnBehaviourPause(Playable playable, FrameData info)
        {
            if (Application.isPlaying)
            {
                ClearFit(fitParameters.key);
            }
            else if (!Application.isPlaying && instance)
            {
                instance.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Weight runs from 0 to 1 with the clip's ease or blend, and the same value feeds all
        /// three strength arguments; midway through a symmetric ease it is 0.5 for each.
        /// </summary>
        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            if (instance == null) return;
            instance.IsBeingDirected = true;
            instance.LoadValues(fitParameters);
            instance.SetStrengthImmediately(info.weight, info.weight, info.weight);
        }

        public FitParameters fitParameters;
        private LetterboxFilter instance;
    }

    [TrackClipType(typeof(LetterboxFilterPlayableAsset))]
    [TrackColor(0.1f, 0.1f, 0.1f)]
    public class LetterboxFilterTrack : TrackAsset
    {
        /// <summary>
        /// Clips whose asset is some other type are skipped; the mixer gets one input per clip
        /// slot.
        /// </summary>
        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            foreach (TimelineClip clip in GetClips())
            {
                var asset = clip.asset as LetterboxFilterPlayableAsset;
                if (asset is null) continue;
                asset.EaseInDuration = clip.easeInDuration;
                asset.EaseOutDuration = clip.easeOutDuration;
            }
            return ScriptPlayable<LetterboxFilterMixer>.Create(graph, inputCount);
        }
    }
}
