/*
 * Moves the attached camera toward a target Transform plus a fixed offset after each frame's
 * updates, easing the motion and optionally ignoring either axis; SetTarget swaps the target and
 * jumps straight to it.
 */
using UnityEngine;

public class CameraFollow2D : MonoBehaviour
{
    [Header("Target")]
    [SerializeField] private Transform target;

    [Header("Follow Settings")]
    [SerializeField] private Vector3 offset = new Vector3(0f, 1f, -10f);
    [SerializeField] private float smoothSpeed = 5f;

    [Header("Options")]
    [SerializeField] private bool followX = true;
    [SerializeField] private bool followY = true;

    public void SetTarget(Transform newTarget)
    {
        target = newTarget;

        if (target != null)
        {
            Vector3 targetPosition = target.position + offset;
            // Jumps to the offset position at once, whatever followX and followY say, so a new
            // target does not cause a long glide from the old view.
            transform.position = new Vector3(targetPosition.x, targetPosition.y, offset.z);
        }
    }

    private void LateUpdate()
    {
        if (target == null)
        {
            return;
        }

        Vector3 targetPosition = target.position + offset;
        Vector3 currentPosition = transform.position;

        if (followX)
        {
            currentPosition.x = targetPosition.x;
        }

        if (followY)
        {
            currentPosition.y = targetPosition.y;
        }

        // Depth always comes from the offset alone, never from the target, so the camera keeps its
        // distance from the 2D plane.
        currentPosition.z = offset.z;

        // Covers a fraction of the remaining gap each frame: with smoothSpeed 5 at 50 frames per
        // second the factor is 0.1, so 10% of the gap closes per frame. Lerp clamps factors above
        // 1, which makes the camera snap.
        transform.position = Vector3.Lerp(
            transform.position,
            currentPosition,
            smoothSpeed * Time.deltaTime
        );
    }
}
