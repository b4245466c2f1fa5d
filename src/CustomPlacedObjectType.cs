/// <summary>
/// Enumerates the placeable object kinds, from coins to the level finish.
/// </summary>
public enum CustomPlacedObjectType
{
    Coin,
    Enemy,
    Cannon,
    Spawn,
    Checkpoint,
    Finish
}
