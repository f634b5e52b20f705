/*
 * This makes bones 1 onward trail along the path taken by bone 0. OnEnable places one TrailPoint
 * at each bone, linked from the last bone toward the first. It also builds a chain of
 * TrailFollowers, each starting on one point and heading for the next. Each LateUpdate first poses
 * bones from the followers. Then, if bone 0 is more than a bone length from the newest point, it
 * appends points at bone-length steps along the straight line to it. Finally it advances the head
 * follower by that distance measured in bone lengths, and the same advance is passed down the
 * chain.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObraNex.ENA4.Rendering
{
public class ArmatureTrail : MonoBehaviour {
    public Transform[] armatureBones;
    private readonly List<TrailPoint> points = new();
    private readonly List<TrailFollower> followers = new();

    /// <summary>
    /// Average spacing between neighbouring bones, used both as point spacing and as follower
    /// separation.
    /// </summary>
    private float boneLength;
    private TrailPoint lastPlacedPoint;
    /// <summary>
    /// The follower created last: it sits on the point of bone 1, heads for bone 0's point, and is
    /// the head of the nextFollower chain.
    /// </summary>
    private TrailFollower lastFollower;

    void OnDrawGizmos() {
        foreach (TrailPoint p in points) {
            Gizmos.color = Color.white;
            if(p.nextPoint != null) Gizmos.DrawLine(p.position, p.nextPoint.position);
        }

        foreach (TrailPoint p in points) {
            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(p.position, 0.5f);
        }

        foreach (TrailFollower p in followers) {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(p.position, 0.5f);

            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere((p.targetPoint.position + p.position) / 2, 0.25f);
        }

        Gizmos.color = Color.magenta;
        if(lastPlacedPoint != null) Gizmos.DrawWireSphere(lastPlacedPoint.position, 0.5f);
    }

    void OnEnable() {
        //Find bone length
        float totalBoneDistance = 0;
        for(int i = 1; i < armatureBones.Length; i++) {
            totalBoneDistance += Vector3.Distance(armatureBones[i].position, armatureBones[i-1].position);
        }

        // Averaging needs at least two bones. For example, bones at 0, 1 and 3 along one axis give
        // (1 + 2) / 2 = 1.5.
        boneLength = totalBoneDistance / (armatureBones.Length - 1);

        for(int i = armatureBones.Length - 1; i >= 0; i--) {
            // Each point's up vector is the bone's backward direction, and GetRotation later uses
            // it as the up axis.
            TrailPoint p = new TrailPoint(armatureBones[i].position, -armatureBones[i].transform.forward);

            if(lastPlacedPoint != null) {
                lastPlacedPoint.nextPoint = p;
                TrailFollower f = new TrailFollower(lastPlacedPoint, boneLength);

                if(lastFollower != null) f.nextFollower = lastFollower;
                lastFollower = f;
                followers.Add(f);
            }


            points.Add(p);
            lastPlacedPoint = p;
            
        }
    }

    void LateUpdate() {
        for(int i = 0; i < armatureBones.Length - 1; i++) {
            Transform target = armatureBones[i+1];
            // Followers were added from the tail end, so bone 1 uses the last follower and the
            // last bone uses the first.
            TrailFollower c = followers[followers.Count - 1 - i];
            
            target.position = c.position;            
            target.rotation = c.GetRotation();
            // After the follower's look rotation, the bone is turned in local space by -90 degrees
            // about X and then 180 degrees about Y.
            target.Rotate(new Vector3(-90, 0, 0));
            target.Rotate(new Vector3(0, 180, 0));
            
        }

        // This is measured before any points are added, so dValue below is the whole distance from
        // the previous newest point.
        float distance = Vector3.Distance(armatureBones[0].position, lastPlacedPoint.position);

        if (distance > boneLength) {
            //More points need to be placed
            Vector3 pos = lastPlacedPoint.position;
            Vector3 dir = (armatureBones[0].position - pos).normalized;
            float counter = distance;

            // With a bone length of 1 and a distance of 2.3, points are added at 1 and 2 along the
            // line, leaving 0.3.
            while (counter > boneLength) {
                counter -= boneLength;
                pos = pos + (dir * boneLength);
                TrailPoint p = new TrailPoint(pos, -armatureBones[0].transform.forward);
                lastPlacedPoint.nextPoint = p;
                lastPlacedPoint = p;
                points.Add(p);
            }

        }

        float dValue = distance / boneLength;
        // Continuing that example, a value of 2.3 steps the head follower past two points and
        // leaves it 0.3 of the way toward the newest one.
        lastFollower.Interpolate(dValue);
        while (points.Count > (armatureBones.Length)) points.RemoveAt(0);
    }

    private class TrailFollower {
        public TrailPoint targetPoint;
        public TrailFollower nextFollower;
        public Vector3 position;
        private readonly float seperationDistance;
        private float interpolationValue;
        private Vector3 lastUp;
        private Vector3 lastDirection;

        public TrailFollower(TrailPoint _currentPoint, float _seperation) {
            position = _currentPoint.position;
            targetPoint = _currentPoint.nextPoint;
            lastDirection = DirectionToTarget();
            lastUp = _currentPoint.upVector;
            seperationDistance = _seperation;
        }

        public void Interpolate(float value) {
            float leftover = value;

            // Each whole unit moves the follower onto its target and retargets it to the next
            // point. A fractional remainder places it that fraction along the segment.
            while(leftover > 0) {
                if (leftover >= 1) {
                    leftover--;

                    if(targetPoint.nextPoint == null) {
                        // When no newer point exists, it stops and passes on value minus leftover.
                        // For example, 2.3 passes on 1.0.
                        if(nextFollower != null) nextFollower.Interpolate(value - leftover);
                        return;
                    }

                    NextPoint();
                } else {
                    position = InterpolationPosition(leftover);
                    leftover = 0;
                }
            }

            if(nextFollower != null) nextFollower.Interpolate(value);
        }

        private void NextPoint() {
            lastUp = targetPoint.upVector;
            // The direction and up at the point being left are saved so GetRotation can blend away
            // from them.
            lastDirection = DirectionToTarget();
            position = targetPoint.position;
            targetPoint = targetPoint.nextPoint;
            interpolationValue = 0;
        }

        private Vector3 InterpolationPosition(float value) {
            interpolationValue = value;
            return Vector3.Lerp(LastPosition(), targetPoint.position, value);
        }

        private Vector3 LastPosition() {
            // The point one separation behind the target, along the current line from the follower
            // to the target.
            return targetPoint.position - (DirectionToTarget() * seperationDistance);
        }

        private Vector3 DirectionToTarget() {
            return (targetPoint.position - position).normalized;
        }

        public Quaternion GetRotation() {
            // Direction and up are blended from the last point's values toward the current ones by
            // the same fraction used for position.
            Vector3 lookDirection = Vector3.Lerp(lastDirection, DirectionToTarget(), interpolationValue);
            Vector3 upDirection = Vector3.Lerp(lastUp, targetPoint.upVector, interpolationValue);
            return Quaternion.LookRotation(lookDirection, upDirection);
        }
    }

    /// <summary>
    /// A point's position and up are fixed once created. Only the link to the next, newer point
    /// changes.
    /// </summary>
    private class TrailPoint {
        public readonly Vector3 position;
        public TrailPoint nextPoint;
        public readonly Vector3 upVector;

        public TrailPoint(Vector3 _position, Vector3 _upVector) {
            position = _position;
            upVector = _upVector;
        }
    }
}
}
