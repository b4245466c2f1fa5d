/*
 * Points the main camera's CameraFollow2D at this player, only on the peer that owns it. An owned
 * object starts a search coroutine on spawn, after each scene load, and from Update whenever it
 * holds no camera. The search retries once per frame for up to 300 frames, and the
 * isTryingToAssignCamera flag keeps only one search running at a time.
 */
using System.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;

public class NetworkLocalCameraTarget : NetworkBehaviour
{
    private CameraFollow2D currentCameraFollow;
    private bool isTryingToAssignCamera;

    public override void OnNetworkSpawn()
    {
        if (!IsOwner)
        {
            return;
        }

        // Subscribed only by the owner, which matches the owner-only unsubscribe in
        // OnNetworkDespawn.
        SceneManager.sceneLoaded += OnSceneLoaded;

        StartAssignCameraRoutine();
    }

    public override void OnNetworkDespawn()
    {
        if (IsOwner)
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }
    }

    private void Update()
    {
        if (!IsOwner)
        {
            return;
        }

        // Host technicznie może być dodatkowo serwerem,
        // ale obiekt gracza należy do clienta/hosta,
        // więc kamera zostaje przypisana tylko do lokalnego właściciela.
        if (currentCameraFollow == null)
        {
            // This also catches a destroyed camera, because Unity's null comparison is true for
            // destroyed objects, so a new search starts.
            StartAssignCameraRoutine();
        }
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (!IsOwner)
        {
            return;
        }

        // Drops the previous camera so the new scene's camera is looked up.
        currentCameraFollow = null;
        StartAssignCameraRoutine();
    }

    private void StartAssignCameraRoutine()
    {
        if (isTryingToAssignCamera)
        {
            return;
        }

        StartCoroutine(AssignCameraRoutine());
    }

    private IEnumerator AssignCameraRoutine()
    {
        isTryingToAssignCamera = true;

        // After 300 frames it gives up with a warning. Update then starts a new search while no
        // camera is assigned.
        for (int i = 0; i < 300; i++)
        {
            if (TryAssignCamera())
            {
                isTryingToAssignCamera = false;
                yield break;
            }

            yield return null;
        }

        Debug.LogWarning("Nie udało się przypisać kamery do lokalnego gracza.");

        isTryingToAssignCamera = false;
    }

    /// <summary>
    /// Fails while Camera.main is missing or has no CameraFollow2D, so the caller simply retries on
    /// a later frame.
    /// </summary>
    private bool TryAssignCamera()
    {
        Camera mainCamera = Camera.main;

        if (mainCamera == null)
        {
            return false;
        }

        CameraFollow2D cameraFollow = mainCamera.GetComponent<CameraFollow2D>();

        if (cameraFollow == null)
        {
            return false;
        }

        cameraFollow.SetTarget(transform);
        currentCameraFollow = cameraFollow;

        Debug.Log("Kamera przypisana do lokalnego gracza. ClientId: " + OwnerClientId);

        return true;
    }
}
