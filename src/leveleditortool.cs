/// <summary>
/// Lists the editor tools: each placeable object kind plus Block, Spike and Erase.
/// </summary>
public enum LevelEditorTool
{
    Block,
    Spike,
    Coin,
    Enemy,
    Cannon,
    Spawn,
    Checkpoint,
    Finish,
    Erase
}
