/*
 * Tags a placed object with its level-object type, set through Setup and read back through
 * ObjectType.
 */
using UnityEngine;

public class CustomLevelPlacedObject : MonoBehaviour
{
    [SerializeField] private CustomPlacedObjectType objectType;

    public CustomPlacedObjectType ObjectType
    {
        get
        {
            return objectType;
        }
    }

    public void Setup(CustomPlacedObjectType type)
    {
        objectType = type;
    }
}
