/*
 * Drives a pause-screen shader on this Image's own copy of its material. Each LateUpdate moves a
 * reveal value toward 1 using unscaled time, so it keeps animating while game time is stopped. It
 * also fades an effect strength toward 0 whenever the background should be hidden and pushes
 * progress, brightness, alpha and time into the shader. ResetMaterial runs on every enable: it
 * restarts the reveal and randomizes the overlay's offset, scale and power using
 * BBQTextureFinder's current texture. Disabling asks BBQTextureFinder to load a new random texture
 * for the next showing.
 */
using JetBrains.Annotations;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{
[RequireComponent(typeof(Image))]
public class PauseImageEffect : MonoBehaviour
{
	[SerializeField] private float animateSpeed = 0.5f;
	[SerializeField] private float hideSpeed = 4.5f;
	[SerializeField] private AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);

	[Header("Idle Fader - Optional")]
	[SerializeField] private IdleFader idleFader = null;

	[Header("Options Menu - Optional")]
	[SerializeField, ShowIf("UseOptionsTabGroup")]
	private int videoOptionsIndex = 2;
	[SerializeField] private OptionsTabGroup optionsTabGroup = null;
	private bool UseOptionsTabGroup => optionsTabGroup != null;

	private static readonly int Progress = Shader.PropertyToID("_Progress");
	private static readonly int Brightness = Shader.PropertyToID("_Brightness");
	private static readonly int OverlayTex = Shader.PropertyToID("_OverlayTex");
	private static readonly int OverlayPower = Shader.PropertyToID("_OverlayPower");
	private static readonly int OverlayOffsetScale = Shader.PropertyToID("_OverlayOffsetScale");
	private static readonly int UnscaledTime = Shader.PropertyToID("_UnscaledTime");
	private static readonly int Alpha = Shader.PropertyToID("_Alpha");

	private const float ImageBrightness = 0.5f;
	private const float ImageBrightnessIdle = 0.8f;

	private float value = 0;
	private float effectStrength = 1;

	private Vector4 offsetScale = new Vector4(0, 0, 1, 1);

	private Image image;
	private Material material;

	private float AnimateSpeed { get; set; }

	public bool IsApplied { get; set; } = true;

	/// <summary>
	/// Hidden when the effect is switched off, or when an active options tab group is showing the
	/// video options tab.
	/// </summary>
	private bool HideBackground => (!IsApplied) || 
	                               (
		                               optionsTabGroup != null && 
		                               optionsTabGroup.isActiveAndEnabled &&
		                               optionsTabGroup.CurrentPanelIndex == videoOptionsIndex
		                               );

	private void Awake()
	{
		AnimateSpeed = animateSpeed;
		image = GetComponent<Image>();
		// Copying the material keeps these per-instance shader values from changing other Images
		// that share the original.
		material = new Material(image.material);
		image.material = material;

		image.material.SetFloat(Progress, 0);
		image.material.SetFloat(Brightness, ImageBrightness);
	}

	private void OnEnable()
	{
		ResetMaterial();
	}

	private void OnDisable()
	{
		BBQTextureFinder.LoadNewRandomTexture();
	}

	private void LateUpdate()
	{
		// At the default speed of 0.5 the reveal takes two seconds, unless SetAnimateTime changed
		// it.
		value = Mathf.MoveTowards(value, 1, Time.unscaledDeltaTime * AnimateSpeed);
		// At the default hideSpeed of 4.5, a full fade in or out takes about 0.22 seconds.
		effectStrength = Mathf.MoveTowards(effectStrength, HideBackground ? 0 : 1, Time.unscaledDeltaTime * hideSpeed);

		image.material.SetFloat(Progress, value * effectStrength);
		// Brightness moves from 0.5 toward 0.8 as the idle fader's strength rises, and stays at
		// 0.5 when there is no fader.
		image.material.SetFloat(Brightness, Mathf.Lerp(ImageBrightness, ImageBrightnessIdle, idleFader != null ? idleFader.IdleStrength : 0.0f));
		image.material.SetFloat(Alpha, curve.Evaluate(value) * effectStrength);
		image.material.SetFloat(UnscaledTime, Time.unscaledTime);
	}

	[PublicAPI]
	public void ResetMaterial()
	{
		IsApplied = true;
		value = 0;
		effectStrength = 1;
		UpdateMaterial();
		if (idleFader)
		{
			idleFader.ResetIdleTime();
		}
	}

	[PublicAPI]
	private void UpdateMaterial()
	{
		float scale = Random.Range(1.1f, 2.5f);
		// The offset range widens with scale, e.g. scale 1.1 allows ±0.05 and scale 2.5 allows
		// ±0.75.
		float bound = (scale / 2) - 0.5f;
		float x = Random.Range(-bound, bound);
		float y = Random.Range(-bound, bound);
		offsetScale = new Vector4(x, y, scale, scale);
		image.material.SetVector(OverlayOffsetScale, offsetScale);
		image.material.SetFloat(OverlayPower, Random.Range(.1f, ImageBrightnessIdle));
		image.material.SetTexture(OverlayTex, BBQTextureFinder.CurrentTexture);
	}

	[PublicAPI]
	public void SetAnimateTime(float secondsValue)
	{
		// Converts a duration into a per-second speed, e.g. 2 seconds gives 0.5; durations under
		// 0.01 are floored there, so the speed never exceeds 100.
		AnimateSpeed = 1f / Mathf.Max(secondsValue, 0.01f);
	}
}
}
