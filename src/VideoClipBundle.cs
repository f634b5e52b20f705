/*
 * Asset pairing a required standard video clip with an optional low-quality variant. GetClip uses
 * the video quality preference in play mode and the standard clip in edit mode, and the low
 * variant falls back to the standard clip when unset. SetClips replaces both at runtime.
 */
using System;
using JetBrains.Annotations;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Video;

namespace ObraNex.ENA4
{
	[PublicAPI]
	[CreateAssetMenu(fileName = "New Video Clip Bundle", menuName = "ENA Dream BBQ/Video Clip Bundle")]
	public class VideoClipBundle : ScriptableObject
	{
		[SerializeField, Required, Tooltip("Standard version of this clip that is used as the baseline for this clip."), BoxGroup("Standard Clip - Required")]
		private VideoClip standardClip = null;

		[SerializeField, Tooltip("Low quality variant of the standard clip, to be shown if the user opts into the \"Low\" video clip quality setting. Optional and if not defined falls back to standard clip."), BoxGroup("Variants - Optional")]
		private VideoClip lowQualityClip = null;

		public VideoClip GetClip()
		{
			// Outside play mode the preferences are not read, and the standard clip is returned.
			if (!Application.isPlaying) return GetClip(VideoClipQuality.Стандартное);
			return GetClip(Preferences.Current.video.VideoClipQuality);
		}

		public VideoClip GetClip(VideoClipQuality clipQuality)
		{
			// Asking for Низкое returns standardClip when the low clip is unset or destroyed; any
			// quality value other than the two handled here throws.
			return  clipQuality      switch
			{
				VideoClipQuality.Стандартное => standardClip,
				VideoClipQuality.Низкое      => lowQualityClip ? lowQualityClip : GetClip(VideoClipQuality.Стандартное),
				_                            => throw new ArgumentOutOfRangeException(nameof(clipQuality), clipQuality, null)
			};
		}

		/// <summary>
		/// Overwrites both clips; passing null for lowQuality makes the Низкое quality return the
		/// standard clip.
		/// </summary>
		public void SetClips([NotNull] VideoClip standard, [CanBeNull] VideoClip lowQuality)
		{
			standardClip   = standard;
			lowQualityClip = lowQuality;
		}
	}
}
