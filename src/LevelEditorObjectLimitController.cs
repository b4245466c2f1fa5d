/*
 * Caps how many coins and checkpoints the editor map holds, checking once per frame in LateUpdate.
 * For each type it gathers markers under placedObjectsParent or, when that is unset, across the
 * whole scene including inactive objects. It orders them oldest first and destroys everything past
 * the limit, starting from the newest.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Ogranicza liczbę niektórych obiektów stawianych w edytorze.
///
/// W tej wersji:
/// - na mapie może być maksymalnie 2 monety,
/// - na mapie może być maksymalnie 2 checkpointy.
///
/// Najstarsze obiekty zostają, a nowo postawione obiekty ponad limit są natychmiast usuwane.
/// </summary>
[DisallowMultipleComponent]
public class LevelEditorObjectLimitController : MonoBehaviour
{
    [Header("Limits per map")]
    [Min(0)]
    [SerializeField] private int maxCoins = 2;

    [Min(0)]
    [SerializeField] private int maxCheckpoints = 2;

    [Header("Optional references")]
    [Tooltip("Najlepiej podepnij ten sam PlacedObjects, który jest ustawiony w LevelEditorManager.")]
    [SerializeField] private Transform placedObjectsParent;

    [SerializeField] private TMP_Text statusText;

    /// <summary>
    /// Count seen at the end of the last check; after trimming it is set to the limit, not to the
    /// count before trimming.
    /// </summary>
    private int lastCoinCount;
    private int lastCheckpointCount;

    private void LateUpdate()
    {
        // LateUpdate runs after the editor's Update, so an object placed this frame is counted and
        // removed before it is drawn.
        EnforceLimit(CustomPlacedObjectType.Coin, maxCoins, "monet", ref lastCoinCount);
        EnforceLimit(CustomPlacedObjectType.Checkpoint, maxCheckpoints, "checkpointów", ref lastCheckpointCount);
    }

    private void EnforceLimit(CustomPlacedObjectType objectType, int limit, string objectLabel, ref int lastKnownCount)
    {
        List<CustomLevelPlacedObject> objects = FindPlacedObjects(objectType);

        if (objects.Count <= limit)
        {
            lastKnownCount = objects.Count;
            return;
        }

        // Najstarsze obiekty zostają. Wszystko powyżej limitu jest usuwane od najnowszego.
        SortByPlacementOrder(objects);

        int removedCount = 0;
        // Example: limit 2 and three coins; the loop starts at index 2 and destroys only that
        // entry, the newest.
        for (int i = objects.Count - 1; i >= limit; i--)
        {
            CustomLevelPlacedObject extraObject = objects[i];

            if (extraObject == null)
                continue;

            Destroy(extraObject.gameObject);
            removedCount++;
        }

        // Nie spamuj statusem co klatkę, jeżeli użytkownik trzyma myszkę przy ostatnim obiekcie.
        if (removedCount > 0 && lastKnownCount <= limit)
        {
            ShowStatus("Limit " + objectLabel + " na mapie wynosi " + limit + ".");
        }

        lastKnownCount = limit;
    }

    private List<CustomLevelPlacedObject> FindPlacedObjects(CustomPlacedObjectType objectType)
    {
        CustomLevelPlacedObject[] allObjects;

        if (placedObjectsParent != null)
        {
            // Passing true includes inactive children in the count.
            allObjects = placedObjectsParent.GetComponentsInChildren<CustomLevelPlacedObject>(true);
        }
        else
        {
            allObjects = FindObjectsByType<CustomLevelPlacedObject>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        }

        List<CustomLevelPlacedObject> result = new List<CustomLevelPlacedObject>();

        foreach (CustomLevelPlacedObject obj in allObjects)
        {
            if (obj == null)
                continue;

            if (obj.ObjectType == objectType)
                result.Add(obj);
        }

        return result;
    }

    private static void SortByPlacementOrder(List<CustomLevelPlacedObject> objects)
    {
        // Null or destroyed entries sort last so they fall in the trimmed range. Siblings compare
        // by sibling index, and a newly parented instance becomes the last child, so a higher
        // index means placed later; objects under different parents fall back to instance ID for a
        // consistent order.
        objects.Sort((CustomLevelPlacedObject first, CustomLevelPlacedObject second) =>
        {
            if (first == null && second == null)
                return 0;

            if (first == null)
                return 1;

            if (second == null)
                return -1;

            Transform firstTransform = first.transform;
            Transform secondTransform = second.transform;

            if (firstTransform.parent == secondTransform.parent)
                return firstTransform.GetSiblingIndex().CompareTo(secondTransform.GetSiblingIndex());

            return first.GetInstanceID().CompareTo(second.GetInstanceID());
        });
    }

    private void ShowStatus(string message)
    {
        if (statusText != null)
            statusText.text = message;

        Debug.Log(message);
    }
}
