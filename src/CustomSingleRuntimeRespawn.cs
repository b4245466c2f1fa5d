/*
 * Sends this object back through the shared level runtime on every frame that its y is below
 * fallYLimit, which is -10 unless set otherwise.
 */
using UnityEngine;

public class CustomSingleRuntimeRespawn : MonoBehaviour
{
    [SerializeField] private float fallYLimit = -10f;

    private void Update()
    {
        if (transform.position.y < fallYLimit)
        {
            if (CustomSingleLevelRuntime.Instance != null)
                CustomSingleLevelRuntime.Instance.RespawnPlayer(gameObject);
        }
    }
}
