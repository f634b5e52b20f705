/*
 * Holds four serialized per-camera toggles exposed as read-only properties. Lantern, skybox and
 * outline effects default to on, and motion blur defaults to off. DisallowMultipleComponent keeps
 * a single set of answers per camera, and no setter is exposed, so the values come only from
 * serialized data.
 */
using ObraNex.ENA4.Audio.Components;
using ObraNex.ENA4.UI;
using UnityEngine;

namespace ObraNex.ENA4.Rendering.CustomRendering
{
	/// <summary>
	/// Additional Camera Data for Custom RenderFeatures to identify which RenderPasses to call.
	/// </summary>
	[RequireComponent(typeof(Camera))]
	[DisallowMultipleComponent]
	public class AdditionalCameraData : MonoBehaviour
	{
		[Tooltip("Will allow Screen-Space Lantern Effects to be drawn to this camera. Adds 2 SetPass Calls.")]
		[SerializeField] private bool lanternEffects = true;
		public bool UseLanternEffects => lanternEffects;

		[Tooltip("Will allow Screen-Space Custom Skybox Effects to be drawn to this camera. Adds 1 SetPass Calls.")]
		[SerializeField] private bool customSkyboxes = true;
		public bool UseCustomSkyboxes => customSkyboxes;

		[Tooltip("Will allow Outline Effects to be drawn to this camera. Adds 4 SetPass Calls.")]
		[SerializeField] private bool outlineEffects = true;
		public bool UseOutlineEffects => outlineEffects;

		[Tooltip("Will allow Motion Blur Effects to be drawn to this camera.")]
		[SerializeField] private bool motionBlur = false;
		public bool UseMotionBlur => motionBlur;
	}
}
