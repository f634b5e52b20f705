/*
 * Static helpers that solve projectile launch velocities under signed gravity, read look and
 * advance input from Rewired players, and convert between linear gain and decibels. Others skip
 * smoothing when time is stopped, raycast for ground below a point, blend values with
 * frame-rate-independent exponential decay, and turn running time into looping 0–1 values.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Rewired;
using Color = UnityEngine.Color;
using Random = UnityEngine.Random;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;
using ActionID = RewiredConsts.ActionID;

namespace ObraNex.ENA4
{
    [PublicAPI]
    public static class MathExtensions
    {

	    #region Projectile Math
	    /// <summary>
	    /// Fixes the horizontal speed and derives flight time as distance over speed, then solves
	    /// dy = v·t + ½·g·t² for the vertical speed. For example, distance 10 at speed 5 gives t =
	    /// 2; with dy = 0 and g = −10, estimatedHeightChange is −20 and the vertical speed is 10.
	    /// </summary>
	    [Pure]
        public static Vector3 GetVelocityToPointByHorizontal(Vector3 startPos, Vector3 targetPos, float horizontalSpeed, float gravity)
        {
	        // Zero or negative speed is rejected, because flight time is the distance divided by
	        // it.
	        if (horizontalSpeed <= 0) 
				throw new ArgumentException("Horizontal speed must be greater than 0.");

			Vector3 horizontalDif = GetHorizontalVectorDifference(startPos, targetPos);

			float horizontalDistance = horizontalDif.magnitude;

			float timeToTarget = horizontalDistance / horizontalSpeed;

			float measurableHeight = targetPos.y - startPos.y;
			float estimatedHeightChange = Mathf.Pow(timeToTarget, 2) / 2 * gravity;
			// Vertical speed = y-dif / time - 1/2 * gravity * time
			float verticalSpeed = (measurableHeight - estimatedHeightChange) / timeToTarget;

			Vector3 direction = horizontalDif.normalized;

			return new Vector3(direction.x * horizontalSpeed, verticalSpeed, direction.z * horizontalSpeed);
		}


		/// <summary>
		/// Overload that discards the flight time.
		/// </summary>
		[Pure]
        public static Vector3 GetVelocityToPointByVertical(Vector3 startPos, Vector3 targetPos, float verticalSpeed, float gravity)
        {
	        return GetVelocityToPointByVertical(startPos, targetPos, verticalSpeed, gravity, out _);
        }

		/// <summary>
		/// Solves ½·g·t² + v·t − dy = 0 for the flight time and spreads the horizontal gap over it.
		/// For example, v = 10, g = −10 and dy = 0 give roots 0 and 2, so time 2 and a horizontal
		/// velocity of half the gap.
		/// </summary>
		[Pure]
        public static Vector3 GetVelocityToPointByVertical(Vector3 startPos, Vector3 targetPos, float verticalSpeed, float gravity, out float totalTimeToTarget)
        {
	        float aQuad = gravity / 2;
	        float bQuad             = verticalSpeed;
	        float cQuad             = -(targetPos.y - startPos.y);

	        float quadRoot1 = (-bQuad + Mathf.Sqrt(bQuad * bQuad - 4 * aQuad * cQuad)) / (2 * aQuad);
	        float quadRoot2 = (-bQuad - Mathf.Sqrt(bQuad * bQuad - 4 * aQuad * cQuad)) / (2 * aQuad);
	        Vector3 horizontalDif = GetHorizontalVectorDifference(startPos, targetPos);

	        // The larger root is the later crossing of the target height, on the way down.
	        totalTimeToTarget = Mathf.Max(quadRoot1, quadRoot2);
	        // A negative discriminant, where the target is higher than this vertical speed can
	        // reach, makes both roots NaN and forces a one-second flight.
	        if (float.IsNaN(totalTimeToTarget))
	        {
		        Debug.LogError($"The initial velocity of {verticalSpeed} was insufficient to reach target. Please use a larger initial value. Falling back to 1");
		        totalTimeToTarget = 1;
	        }

	        return new Vector3(0, verticalSpeed, 0) + (horizontalDif / totalTimeToTarget);
        }

		[Pure]
        public static float GetVerticalVelocityToHeight(float initialHeight, float targetHeight, float gravity)
        {
	        // A target below the start needs no upward speed, so 0 is returned.
	        if (initialHeight > targetHeight) return 0;
	        float heightDifference = targetHeight - initialHeight;
	        // Gives the launch speed whose apex is exactly the target height, with gravity
	        // negative. For example, g = −9.81 and a 2 m rise give √39.24 ≈ 6.26; a positive
	        // gravity takes a negative root and yields NaN.
	        float speed = Mathf.Sqrt(2f * -1 * gravity * heightDifference);
	        return speed;
        }

		[Pure]
        public static Vector3 GetHorizontalVectorDifference(this Vector3 from, Vector3 to)
        {
	        Vector3 difference = to - from;
	        // Dropping y leaves only the ground-plane offset.
	        difference.y = 0;
	        return difference;
        }
		
        [Pure]
        public static Vector3 GetVectorDifference(Vector3 from, Vector3 to)
        {
	        return to - from;
        }

        #endregion

        [Pure] 
        public static Vector3 RandomVector3(float min, float max)
        {
	        // Each axis is drawn independently, so the result fills a cube rather than a sphere.
	        return new Vector3(Random.Range(min, max), Random.Range(min, max), Random.Range(min, max));
        }

        [Pure]
        public static Vector2 GetPlayerLook(this Player player)
        {
	        Vector2 sensitivity = Preferences.Current.player.LookSensitivity;
	        // Stick look is scaled by frame time; mouse look is left per-frame and damped by ten
	        // instead.
	        Vector2 stickLook = player.GetAxis2D(ActionID.LookH, ActionID.LookV);
	        stickLook *= sensitivity;
	        // At 60 fps, full stick deflection adds about 1.67 × sensitivity per frame.
	        stickLook *= Time.deltaTime * 100f;
	        
	        Vector2 mouseLook   = player.GetAxis2D(ActionID.LookHMouse, ActionID.LookVMouse);
	        mouseLook *= sensitivity;
	        // A raw mouse delta of 5 adds 0.5 × sensitivity.
	        mouseLook /= 10f;
	        
	        return stickLook + mouseLook;
        }

        [Pure]
        public static float CalculateCurveDuration(this AnimationCurve curve)
        {
        	// An empty curve has no length.
        	if (curve.keys.Length == 0)
        	{
        		return 0;
        	}
        	// Returns the time of the last key, which Unity keeps sorted by time, so the duration
        	// is measured from time 0 rather than from the first key.
        	return curve.keys[curve.length - 1].time;
        }

		[Pure]
		public static bool IsFinalizedState(this SaveDataPlayerQuestData.Stage stage)
		{
			// Failed and Completed count as finalized; every other stage does not.
			return stage is SaveDataPlayerQuestData.Stage.Failed or SaveDataPlayerQuestData.Stage.Completed;
		}
		
		[Pure]
		public static Controller GetJoystick(this Player.ControllerHelper controllers)
		{
			// Prefers the player's last active joystick, then the first connected joystick, and
			// returns null if none is connected.
			if (controllers.GetLastActiveController(ControllerType.Joystick) is not { } joystick)
			{
				if (ReInput.controllers.joystickCount <= 0) return null;
				
				joystick = ReInput.controllers.Joysticks[0];
			}
			return joystick;
		}
		
		[Pure]
		public static Controller GetCustomController(this Player.ControllerHelper controllers)
		{
			// Same fallback order as GetJoystick, applied to custom controllers.
			if (controllers.GetLastActiveController(ControllerType.Custom) is not { } customController)
			{
				if (ReInput.controllers.customControllerCount <= 0) return null;
				
				customController = ReInput.controllers.CustomControllers[0];
			}
			return customController;
		}

		[Pure]
		public static float LinearToDecibel(this float linear)
		{
			// For example, 1 gives 0 dB and 0.5 gives about −6.02 dB. An input of 0 gives
			// −infinity from the log, which the clamp turns into −144.
			linear = Mathf.Clamp01(linear);
			return Mathf.Clamp(20f * Mathf.Log10(linear), -144, 0);
		}

		[Pure]
		public static float DecibelToLinear(this float decibel)
		{
			// The inverse of the conversion above: −6.02 dB gives about 0.5, and positive decibels
			// are capped at 1.
			return Mathf.Clamp01(Mathf.Pow(10, decibel / 20));
		}
		
		public static float SmoothDamp(this float current, float target, ref float currentVelocity, float smoothTime)
		{
			// While deltaTime is zero, such as when the time scale is 0, the value and its
			// velocity are left untouched.
			if (Time.deltaTime <= 0) return current;  
			return Mathf.SmoothDamp(current, target, ref currentVelocity, smoothTime);
		}
		
		public static float SmoothDampAngle(float current, float target, ref float currentVelocity, float smoothTime)
		{
			if (Time.deltaTime <= 0) return current;
			return Mathf.SmoothDampAngle(current, target, ref currentVelocity, smoothTime);
		}
		
		public static bool TryGetPlayer(this Collider collider, out PlayerCore playerCore)
		{
			// A collider counts only when its attached rigidbody is tagged Player. PlayerCore is
			// looked up on that rigidbody's object, not on the collider's.
			if (collider.attachedRigidbody && collider.attachedRigidbody.CompareTag("Player"))
			{
				return collider.attachedRigidbody.TryGetComponent(out playerCore);
			}

			playerCore = null;
			return false;
		}
		
		public static bool TryGetPlayer(this Collision collision, out PlayerCore playerCore)
		{
			return collision.collider.TryGetPlayer(out playerCore);
		}

		public static float NextRange(this System.Random random, float min, float max)
		{
			// NextDouble lies in [0, 1), so max itself is never returned.
			return Mathf.Lerp(min, max, (float) random.NextDouble());
		}

		public static Vector3 GroundPosition(this Vector3 current, Vector2 headroomAndFloor, int layerMask = 1, float offset = 0f)
		{
			// Returns the input unchanged when no ground is hit; otherwise returns the hit point
			// raised by offset.
			return !TryGetNearestGround(current, headroomAndFloor, layerMask, out var hit) ? current : hit.point + new Vector3(0f, offset, 0f);
		}
		
		public static Vector3 GroundPosition(this Vector3 current, float maxDistance = 1f, int layerMask = 1, float offset = 0f)
		{
			return !TryGetNearestGround(current, maxDistance, layerMask, out var hit) ? current : hit.point + new Vector3(0f, offset, 0f);
		}
		
		public static bool TryGetNearestGround(Vector3 startPosition, float maxDistance, int layerMask, out RaycastHit hit)
		{
			// Splits one distance into headroom and floor space. For example, 1 gives 0.35 and
			// 0.65, 4 gives 0.5 (the cap) and 3.5, and 0 is raised to 0.1, giving 0.035 and 0.065.
			maxDistance          = Mathf.Max(maxDistance, 0.1f);
			var headroom = Mathf.Clamp(maxDistance * 0.35f, 0f, 0.5f);
			var floorSpace = maxDistance - headroom;
			return TryGetNearestGround(startPosition, new Vector2(headroom, floorSpace), layerMask, out hit);
		}

		public static bool TryGetNearestGround(Vector3 startPosition, Vector2 headroomAndFloor, int layerMask, out RaycastHit hit)
		{
			// Both spans are at least 0.05, so even the 0.035 headroom from the overload above
			// becomes 0.05.
			var headroom = Mathf.Max(headroomAndFloor.x, 0.05f);
			var floorSpace = Mathf.Max(headroomAndFloor.y, 0.05f);
			// The ray starts above the point and travels down through it, so ground slightly above
			// the start is still found; trigger colliders are ignored.
			return Physics.Raycast(new Ray(startPosition + (Vector3.up * headroom), Vector3.down), out hit, headroom+floorSpace, layerMask, QueryTriggerInteraction.Ignore);
		}
		
		[Pure]
		public static float ExponentialDecay(this float a, float b, float decay, float deltaTime)
		{
			// Keeps exp(−decay·dt) of the remaining gap, independent of frame rate. For example, a
			// = 10, b = 0, decay 1 and dt 1 give 10·e⁻¹ ≈ 3.68.
			return b + (a - b) * Mathf.Exp(-decay * deltaTime);
		}
		
		[Pure]
		public static Vector2 ExponentialDecay(this Vector2 a, Vector2 b, float decay, float deltaTime)
		{
			return b + (a - b) * Mathf.Exp(-decay * deltaTime);
		}
		
		[Pure]
		public static Vector3 ExponentialDecay(this Vector3 a, Vector3 b, float decay, float deltaTime)
		{
			return b + (a - b) * Mathf.Exp(-decay * deltaTime);
		}
		
		public static Color ExponentialDecay(this Color a, Color b, float decay, float deltaTime, bool maintainAlpha = true)
		{
			var newColor = b + (a - b) * Mathf.Exp(-decay * deltaTime);
			// By default the alpha stays at a's value, and only the colour channels move toward b.
			newColor.a = maintainAlpha ? a.a : newColor.a;
			return newColor;
		}

		/// <summary>
		/// Rewired action ids whose press counts as an advance input.
		/// </summary>
		private static readonly int[] AdvanceActionIds = new[] {2, 31, 32, 36, 37, 0, 1};
		
		public static bool GetAdvanceButtonDown(this Player player)
		{
			// A press in either the positive or the negative direction of any listed action
			// counts.
			return AdvanceActionIds.Any(actionId => player.GetButtonDown(actionId) || player.GetNegativeButtonDown(actionId));
		}

		public static float GetPingPongTValue(float totalTime, float rate)
        {
            // Rates at or below 0.001 return 0, which also avoids dividing by a near-zero rate.
            if (rate <= 0.001f) return 0f;
            
            var value = Mathf.Clamp01((totalTime % rate) / rate);
            // Folds the saw into a triangle that rises and falls once per period. For example,
            // with rate 2, time 2.5 gives phase 0.25 and a value of 0.5, and time 3 gives phase
            // 0.5 and a value of 1.
            value = Mathf.Min(2f * value, 2f - (2f * value));
            return Mathf.Clamp01(value);
        }
        
        public static float GetTValue(float totalTime, float rate)
        {
            if (rate <= 0.001f) return 0f;
            // A saw that rises from 0 to 1 over each period of length rate.
            return Mathf.Clamp01((totalTime % rate) / rate);
        }
    }
}
