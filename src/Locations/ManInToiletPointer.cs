/*
 * Turns this object to face the player, or the main camera when there is no player, over 0.75 s
 * with an overshooting ease.
 */
using DG.Tweening;
using ObraNex.ENA4.Rendering;
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
    public class ManInToiletPointer : MonoBehaviour
    {
        public void PointToPlayer()
        {
            var targetTransform = PlayerCore.Instance != null ? PlayerCore.Instance.transform : CameraController.MainCamera.transform;
            transform.DOLookAt(targetTransform.position, 0.75f).SetEase(Ease.OutBack);
        }
    }
}
