/*
 * Runs a tile-and-object level editor: each frame it moves and zooms the camera, reads tool
 * hotkeys and turns mouse clicks into edits on the grid cell under the cursor. Blocks and spikes
 * are tiles on two tilemaps, while coins, enemies, cannons, spawn, checkpoints and finish are
 * prefab instances under placedObjectsParent, each tagged with a CustomLevelPlacedObject marker
 * that records its type. Placing anything first clears whatever else sits in that cell. SaveLevel
 * turns the tilemaps and markers into CustomLevelData for CustomLevelStorage, and LoadLevel clears
 * the editor and rebuilds it from that stored data.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using UnityEngine.EventSystems;
using TMPro;

public class LevelEditorManager : MonoBehaviour
{
    [Header("Grid / Tilemaps")]
    [SerializeField] private Grid grid;
    /// <summary>
    /// Blocks and spikes sit on separate tilemaps; the placement methods keep them apart per cell
    /// by clearing the other map.
    /// </summary>
    [SerializeField] private Tilemap blockTilemap;
    [SerializeField] private Tilemap spikeTilemap;
    [SerializeField] private TileBase blockTile;
    [SerializeField] private TileBase spikeTile;

    [Header("Object Preview Prefabs")]
    [SerializeField] private GameObject coinEditorPrefab;
    [SerializeField] private GameObject enemyEditorPrefab;
    [SerializeField] private GameObject cannonEditorPrefab;
    [SerializeField] private GameObject spawnEditorPrefab;
    [SerializeField] private GameObject checkpointEditorPrefab;
    [SerializeField] private GameObject finishEditorPrefab;
    /// <summary>
    /// Parent for every object the editor creates; Start makes one when none is assigned. New
    /// instances are appended as its last children, which the limit controller reads as placement
    /// order.
    /// </summary>
    [SerializeField] private Transform placedObjectsParent;

    [Header("Camera")]
    [SerializeField] private Camera editorCamera;

    [Header("UI")]
    [SerializeField] private TMP_Text toolText;
    [SerializeField] private TMP_Text statusText;

    [Header("Play Scenes")]
    [SerializeField] private string customSingleSceneName = "CustomSingleLevel";
    /// <summary>
    /// Only appears in the log message of PlayMultiplayer; the scene actually loaded there is the
    /// menu.
    /// </summary>
    [SerializeField] private string customMultiplayerSceneName = "CustomMultiplayerLevel";

    [SerializeField] private float cameraMoveSpeed = 12f;
    [SerializeField] private float cameraZoomSpeed = 4f;
    /// <summary>
    /// Clamp range for orthographicSize while zooming; a perspective camera is never zoomed.
    /// </summary>
    [SerializeField] private float minCameraSize = 3f;
    [SerializeField] private float maxCameraSize = 20f;
    [SerializeField] private bool enableMiddleMouseDrag = true;

    /// <summary>
    /// Holds the enum's default value until a hotkey or UI button calls SetTool.
    /// </summary>
    private LevelEditorTool currentTool;
    /// <summary>
    /// Mouse position in pixels on the previous middle-drag frame.
    /// </summary>
    private Vector3 lastMousePosition;


    private void Start()
    {
        if (editorCamera == null)
            editorCamera = Camera.main;

        // The parent must exist before LoadLevel, because loading instantiates objects under
        // placedObjectsParent.
        if (placedObjectsParent == null)
        {
            GameObject parentObject = new GameObject("PlacedObjects");
            placedObjectsParent = parentObject.transform;
        }

        LoadLevel();
        UpdateToolText();
    }

    /// <summary>
    /// Hotkeys are read before clicks, so a tool key and a click in the same frame use the new
    /// tool.
    /// </summary>
    private void Update()
    {
        HandleCameraMovement();
        HandleHotkeys();
        HandleMouseEditing();
    }

    private void HandleCameraMovement()
    {
        if (editorCamera == null)
            return;

        float horizontal = 0f;
        float vertical = 0f;

        if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
            horizontal -= 1f;

        if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
            horizontal += 1f;

        if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
            vertical += 1f;

        if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))
            vertical -= 1f;

        // Normalizing keeps diagonal movement as fast as straight movement, and unscaled time
        // keeps the camera working while Time.timeScale is 0.
        Vector3 moveDirection = new Vector3(horizontal, vertical, 0f).normalized;
        editorCamera.transform.position += moveDirection * cameraMoveSpeed * Time.unscaledDeltaTime;

        float scroll = Input.mouseScrollDelta.y;

        if (Mathf.Abs(scroll) > 0.01f)
        {
            if (editorCamera.orthographic)
            {
                // Scrolling up (positive y) shrinks the size and zooms in; with size 5, scroll 1
                // and speed 4 the result is 1, clamped to 3.
                editorCamera.orthographicSize -= scroll * cameraZoomSpeed;
                editorCamera.orthographicSize = Mathf.Clamp(
                    editorCamera.orthographicSize,
                    minCameraSize,
                    maxCameraSize
                );
            }
        }

        if (enableMiddleMouseDrag)
        {
            // Recording the position on press makes the first drag frame's delta zero instead of a
            // jump from a stale position.
            if (Input.GetMouseButtonDown(2))
                lastMousePosition = Input.mousePosition;

            if (Input.GetMouseButton(2))
            {
                Vector3 mouseDelta = Input.mousePosition - lastMousePosition;
                lastMousePosition = Input.mousePosition;

                // Panning scales with zoom and runs opposite to the mouse: at size 8 a 100-pixel
                // drag moves the camera 1 unit, at size 16 it moves 2.
                float speedMultiplier = editorCamera.orthographicSize / 8f;

                Vector3 moveDelta = new Vector3(
                    -mouseDelta.x,
                    -mouseDelta.y,
                    0f
                ) * speedMultiplier * 0.01f;

                editorCamera.transform.position += moveDelta;
            }
        }
    }

    private void HandleHotkeys()
    {
        if (Input.GetKeyDown(KeyCode.Alpha1)) SetTool(LevelEditorTool.Block);
        if (Input.GetKeyDown(KeyCode.Alpha2)) SetTool(LevelEditorTool.Spike);
        if (Input.GetKeyDown(KeyCode.Alpha3)) SetTool(LevelEditorTool.Coin);
        if (Input.GetKeyDown(KeyCode.Alpha4)) SetTool(LevelEditorTool.Enemy);
        if (Input.GetKeyDown(KeyCode.Alpha5)) SetTool(LevelEditorTool.Cannon);
        if (Input.GetKeyDown(KeyCode.Alpha6)) SetTool(LevelEditorTool.Spawn);
        if (Input.GetKeyDown(KeyCode.Alpha7)) SetTool(LevelEditorTool.Checkpoint);
        if (Input.GetKeyDown(KeyCode.Alpha8)) SetTool(LevelEditorTool.Finish);
        if (Input.GetKeyDown(KeyCode.Alpha9)) SetTool(LevelEditorTool.Erase);

        // Reloading clears the editor and redraws the stored level, so edits made since the last
        // save are dropped.
        if (Input.GetKeyDown(KeyCode.L))
            LoadLevel();

        // Holding Ctrl does not stop camera movement, so S also moves the camera down in the frame
        // the level is saved.
        if ((Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) &&
            Input.GetKeyDown(KeyCode.S))
        {
            SaveLevel();
        }
    }

    /// <summary>
    /// Clicks over UI are ignored so pressing a toolbar button does not also edit the cell behind
    /// it; the early return also skips the right-click check for that frame.
    /// </summary>
    private void HandleMouseEditing()
    {
        if (Input.GetMouseButtonDown(0))
        {
            if (IsPointerOverUi())
                return;

            UseCurrentToolAtMouse();
        }

        if (Input.GetMouseButtonDown(1))
        {
            if (IsPointerOverUi())
                return;

            EraseAtMouse();
        }
    }

    /// <summary>
    /// Returns false when no EventSystem exists, so editing still works in a scene without UI input
    /// handling.
    /// </summary>
    private bool IsPointerOverUi()
    {
        return EventSystem.current != null &&
               EventSystem.current.IsPointerOverGameObject();
    }

    /// <summary>
    /// Parameterless wrappers for UI events, whose persistent calls cannot pass this enum.
    /// </summary>
    public void SetToolBlock() => SetTool(LevelEditorTool.Block);
    public void SetToolSpike() => SetTool(LevelEditorTool.Spike);
    public void SetToolCoin() => SetTool(LevelEditorTool.Coin);
    public void SetToolEnemy() => SetTool(LevelEditorTool.Enemy);
    public void SetToolCannon() => SetTool(LevelEditorTool.Cannon);
    public void SetToolSpawn() => SetTool(LevelEditorTool.Spawn);
    public void SetToolCheckpoint() => SetTool(LevelEditorTool.Checkpoint);
    public void SetToolFinish() => SetTool(LevelEditorTool.Finish);
    public void SetToolErase() => SetTool(LevelEditorTool.Erase);

    public void SetTool(LevelEditorTool tool)
    {
        currentTool = tool;
        UpdateToolText();
    }

    /// <summary>
    /// Only Spawn and Finish are placed with unique set to true, so there is one of each; the other
    /// object types may repeat, with coins and checkpoints capped by the limit controller.
    /// </summary>
    private void UseCurrentToolAtMouse()
    {
        Vector3Int cell = GetMouseCell();

        switch (currentTool)
        {
            case LevelEditorTool.Block:
                PlaceBlock(cell);
                break;

            case LevelEditorTool.Spike:
                PlaceSpike(cell);
                break;

            case LevelEditorTool.Coin:
                PlaceObject(cell, CustomPlacedObjectType.Coin, coinEditorPrefab, false);
                break;

            case LevelEditorTool.Enemy:
                PlaceObject(cell, CustomPlacedObjectType.Enemy, enemyEditorPrefab, false);
                break;

            case LevelEditorTool.Cannon:
                PlaceObject(cell, CustomPlacedObjectType.Cannon, cannonEditorPrefab, false);
                break;

            case LevelEditorTool.Spawn:
                PlaceObject(cell, CustomPlacedObjectType.Spawn, spawnEditorPrefab, true);
                break;

            case LevelEditorTool.Checkpoint:
                PlaceObject(cell, CustomPlacedObjectType.Checkpoint, checkpointEditorPrefab, false);
                break;

            case LevelEditorTool.Finish:
                PlaceObject(cell, CustomPlacedObjectType.Finish, finishEditorPrefab, true);
                break;

            case LevelEditorTool.Erase:
                EraseAtCell(cell);
                break;
        }
    }

    private Vector3Int GetMouseCell()
    {
        // Zeroing z puts the point on the grid plane before WorldToCell, so the click edits the
        // cell containing the cursor.
        Vector3 mouseWorldPosition = editorCamera.ScreenToWorldPoint(Input.mousePosition);
        mouseWorldPosition.z = 0f;

        return grid.WorldToCell(mouseWorldPosition);
    }

    private Vector3 GetCellCenter(Vector3Int cell)
    {
        return grid.GetCellCenterWorld(cell);
    }

    /// <summary>
    /// Writes a block and clears any spike and placed objects in the same cell; a missing tilemap
    /// or tile only sets a status message.
    /// </summary>
    private void PlaceBlock(Vector3Int cell)
    {
        if (blockTilemap == null || blockTile == null)
        {
            SetStatus("Brak blockTilemap albo blockTile.");
            return;
        }

        blockTilemap.SetTile(cell, blockTile);

        if (spikeTilemap != null)
            spikeTilemap.SetTile(cell, null);

        EraseObjectsAtCell(cell);
    }

    /// <summary>
    /// Same steps as PlaceBlock with the two tilemaps swapped.
    /// </summary>
    private void PlaceSpike(Vector3Int cell)
    {
        if (spikeTilemap == null || spikeTile == null)
        {
            SetStatus("Brak spikeTilemap albo spikeTile.");
            return;
        }

        spikeTilemap.SetTile(cell, spikeTile);

        if (blockTilemap != null)
            blockTilemap.SetTile(cell, null);

        EraseObjectsAtCell(cell);
    }

    private void PlaceObject(Vector3Int cell, CustomPlacedObjectType type, GameObject prefab, bool unique)
    {
        if (prefab == null)
        {
            SetStatus("Brak prefaba dla: " + type);
            return;
        }

        // Every existing instance of a unique type is destroyed first, wherever it is, so placing
        // a second spawn effectively moves it.
        if (unique)
            RemoveObjectsOfType(type);

        if (blockTilemap != null)
            blockTilemap.SetTile(cell, null);

        if (spikeTilemap != null)
            spikeTilemap.SetTile(cell, null);

        EraseObjectsAtCell(cell);

        // Objects snap to the cell center, so EraseObjectsAtCell later maps them back to the same
        // cell.
        GameObject obj = Instantiate(prefab, GetCellCenter(cell), Quaternion.identity, placedObjectsParent);

        // Prefabs without the marker get one added; Setup records the type that SaveLevel,
        // RemoveObjectsOfType and the limit controller read.
        CustomLevelPlacedObject marker = obj.GetComponent<CustomLevelPlacedObject>();
        if (marker == null)
            marker = obj.AddComponent<CustomLevelPlacedObject>();

        marker.Setup(type);
    }

    private void EraseAtMouse()
    {
        Vector3Int cell = GetMouseCell();
        EraseAtCell(cell);
    }

    private void EraseAtCell(Vector3Int cell)
    {
        if (blockTilemap != null)
            blockTilemap.SetTile(cell, null);

        if (spikeTilemap != null)
            spikeTilemap.SetTile(cell, null);

        EraseObjectsAtCell(cell);
    }

    /// <summary>
    /// Scans every active marker in the scene rather than only placedObjectsParent's children, and
    /// compares grid cells, not exact positions.
    /// </summary>
    private void EraseObjectsAtCell(Vector3Int cell)
    {
        CustomLevelPlacedObject[] objects = FindObjectsOfType<CustomLevelPlacedObject>();
        List<GameObject> toDestroy = new List<GameObject>();

        foreach (var obj in objects)
        {
            Vector3Int objCell = grid.WorldToCell(obj.transform.position);

            if (objCell == cell)
                toDestroy.Add(obj.gameObject);
        }

        // Destroy takes effect at frame end; the removed objects leave the placed-objects parent
        // first, so the limit controller does not count them with the one placed in their cell.
        foreach (var obj in toDestroy)
        {
            obj.transform.SetParent(null);
            Destroy(obj);
        }
    }

    /// <summary>
    /// Destroys every marked object of the type, keeping none.
    /// </summary>
    private void RemoveObjectsOfType(CustomPlacedObjectType type)
    {
        CustomLevelPlacedObject[] objects = FindObjectsOfType<CustomLevelPlacedObject>();

        foreach (var obj in objects)
        {
            if (obj.ObjectType == type)
                Destroy(obj.gameObject);
        }
    }

    public void SaveLevel()
    {
        // Tiles are stored as cell coordinates and objects as world positions. With several spawn
        // or finish markers the last one enumerated wins, since each overwrites the same field.
        CustomLevelData data = new CustomLevelData();
        data.levelName = "Custom Level";

        SaveTilemap(blockTilemap, data.blockCells);
        SaveTilemap(spikeTilemap, data.spikeCells);

        CustomLevelPlacedObject[] objects = FindObjectsOfType<CustomLevelPlacedObject>();

        foreach (var obj in objects)
        {
            if (obj.ObjectType == CustomPlacedObjectType.Coin)
                data.coinPositions.Add(new CustomVector2(obj.transform.position));

            else if (obj.ObjectType == CustomPlacedObjectType.Enemy)
                data.enemyPositions.Add(new CustomVector2(obj.transform.position));

            else if (obj.ObjectType == CustomPlacedObjectType.Cannon)
                data.cannonPositions.Add(new CustomVector2(obj.transform.position));

            else if (obj.ObjectType == CustomPlacedObjectType.Spawn)
            {
                data.spawnPosition = new CustomVector2(obj.transform.position);
                data.hasSpawn = true;
            }

            else if (obj.ObjectType == CustomPlacedObjectType.Checkpoint)
                data.checkpointPositions.Add(new CustomVector2(obj.transform.position));

            else if (obj.ObjectType == CustomPlacedObjectType.Finish)
            {
                data.finishPosition = new CustomVector2(obj.transform.position);
                data.hasFinish = true;
            }
        }

        // The level is saved even without spawn or finish; the status only warns, reporting a
        // missing spawn ahead of a missing finish.
        if (!data.hasSpawn)
            SetStatus("Uwaga: poziom zapisany bez spawnu.");
        else if (!data.hasFinish)
            SetStatus("Uwaga: poziom zapisany bez mety.");
        else
            SetStatus("Poziom zapisany.");

        CustomLevelStorage.SaveMainLevel(data);
    }

    private void SaveTilemap(Tilemap tilemap, List<CustomVector3Int> target)
    {
        if (tilemap == null)
            return;

        // cellBounds can cover empty cells, so HasTile filters them; a null tilemap adds nothing.
        foreach (Vector3Int pos in tilemap.cellBounds.allPositionsWithin)
        {
            if (tilemap.HasTile(pos))
                target.Add(new CustomVector3Int(pos));
        }
    }

    public void LoadLevel()
    {
        // Replaces everything in the editor with the stored level; ClearLevel's status message is
        // overwritten by this one.
        CustomLevelData data = CustomLevelStorage.LoadMainLevel();
        DrawLevelDataInEditor(data);
        SetStatus("Poziom wczytany.");
    }

    /// <summary>
    /// Removes all tiles and every active marked object in the scene, whether or not it sits under
    /// placedObjectsParent.
    /// </summary>
    public void ClearLevel()
    {
        if (blockTilemap != null)
            blockTilemap.ClearAllTiles();

        if (spikeTilemap != null)
            spikeTilemap.ClearAllTiles();

        CustomLevelPlacedObject[] objects = FindObjectsOfType<CustomLevelPlacedObject>();

        // Destroy is deferred, so old objects exist until frame end; they leave the placed-objects
        // parent first, so the limit controller does not count them with the ones a reload creates.
        foreach (var obj in objects)
        {
            obj.transform.SetParent(null);
            Destroy(obj.gameObject);
        }

        SetStatus("Poziom wyczyszczony.");
    }

    /// <summary>
    /// Saves first so the stored level matches the current edits before the play scene loads.
    /// </summary>
    public void PlaySinglePlayer()
    {
        SaveLevel();
        SceneManager.LoadScene(customSingleSceneName);
    }

    /// <summary>
    /// Saves, then returns to the Menu scene instead of opening a multiplayer scene directly; the
    /// log names the scene to choose there.
    /// </summary>
    public void PlayMultiplayer()
    {
        SaveLevel();
        SceneManager.LoadScene("Menu");
        Debug.Log("Wróć do panelu multiplayer i wybierz scenę: " + customMultiplayerSceneName);
    }

    /// <summary>
    /// Clears first so a load never merges with existing content. Tiles need both tilemap and tile
    /// assigned, and objects are recreated at their saved world positions without snapping.
    /// </summary>
    private void DrawLevelDataInEditor(CustomLevelData data)
    {
        ClearLevel();

        if (blockTilemap != null && blockTile != null)
        {
            foreach (var cell in data.blockCells)
                blockTilemap.SetTile(cell.ToVector3Int(), blockTile);
        }

        if (spikeTilemap != null && spikeTile != null)
        {
            foreach (var cell in data.spikeCells)
                spikeTilemap.SetTile(cell.ToVector3Int(), spikeTile);
        }

        foreach (var pos in data.coinPositions)
            CreateEditorPlacedObject(pos.ToVector3(), CustomPlacedObjectType.Coin, coinEditorPrefab);

        foreach (var pos in data.enemyPositions)
            CreateEditorPlacedObject(pos.ToVector3(), CustomPlacedObjectType.Enemy, enemyEditorPrefab);

        foreach (var pos in data.cannonPositions)
            CreateEditorPlacedObject(pos.ToVector3(), CustomPlacedObjectType.Cannon, cannonEditorPrefab);

        // Spawn and finish are single values, drawn only when their has flags are set.
        if (data.hasSpawn)
            CreateEditorPlacedObject(data.spawnPosition.ToVector3(), CustomPlacedObjectType.Spawn, spawnEditorPrefab);

        foreach (var pos in data.checkpointPositions)
            CreateEditorPlacedObject(pos.ToVector3(), CustomPlacedObjectType.Checkpoint, checkpointEditorPrefab);

        if (data.hasFinish)
            CreateEditorPlacedObject(data.finishPosition.ToVector3(), CustomPlacedObjectType.Finish, finishEditorPrefab);
    }

    /// <summary>
    /// Same marker setup as PlaceObject, but without clearing the cell or enforcing uniqueness; a
    /// missing prefab logs a warning and skips that object.
    /// </summary>
    private void CreateEditorPlacedObject(Vector3 position, CustomPlacedObjectType type, GameObject prefab)
    {
        if (prefab == null)
        {
            Debug.LogWarning("Brak prefaba edytora dla: " + type);
            return;
        }

        GameObject obj = Instantiate(prefab, position, Quaternion.identity, placedObjectsParent);

        CustomLevelPlacedObject marker = obj.GetComponent<CustomLevelPlacedObject>();
        if (marker == null)
            marker = obj.AddComponent<CustomLevelPlacedObject>();

        marker.Setup(type);
    }

    private void UpdateToolText()
    {
        if (toolText != null)
        {
            // The tool name comes from the enum's ToString, followed by a fixed line of control
            // hints.
            toolText.text =
                "Narzędzie: " + currentTool +
                " | 5: działo | 6: spawn | 7: checkpoint | 8: meta | 9: gumka | WASD/Strzałki: kamera | Scroll: zoom | PPM: usuń";
        }
    }

    /// <summary>
    /// Writes to the status label when one is assigned and always logs, so messages still appear
    /// without UI.
    /// </summary>
    private void SetStatus(string message)
    {
        if (statusText != null)
            statusText.text = message;

        Debug.Log(message);
    }
}
