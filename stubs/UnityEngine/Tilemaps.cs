// Stand-in of Unity's Grid and Tilemaps: cells of size 1 from the grid's position, tiles kept per
// cell, cellBounds over the cells that hold a tile, and a TilemapCollider2D whose boxes are the
// cells of its tilemap's tiles.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Grid : Behaviour
    {
        public Vector3Int WorldToCell(Vector3 worldPosition)
        {
            Vector3 local = worldPosition - transform.position;
            return new Vector3Int(Mathf.FloorToInt(local.x), Mathf.FloorToInt(local.y), 0);
        }

        public Vector3 GetCellCenterWorld(Vector3Int cell)
        {
            return transform.position + new Vector3(cell.x + 0.5f, cell.y + 0.5f, 0f);
        }
    }
}

namespace UnityEngine.Tilemaps
{
    public abstract class TileBase : ScriptableObject
    {
    }

    public class Tile : TileBase
    {
    }

    public class Tilemap : Behaviour
    {
        [System.NonSerialized] private Dictionary<Vector3Int, TileBase> tiles = new Dictionary<Vector3Int, TileBase>();

        public BoundsInt cellBounds
        {
            get
            {
                if (tiles.Count == 0)
                    return new BoundsInt(Vector3Int.zero, Vector3Int.zero);

                Vector3Int min = new Vector3Int(tiles.Keys.Min(cell => cell.x), tiles.Keys.Min(cell => cell.y), tiles.Keys.Min(cell => cell.z));
                Vector3Int max = new Vector3Int(tiles.Keys.Max(cell => cell.x), tiles.Keys.Max(cell => cell.y), tiles.Keys.Max(cell => cell.z));
                return new BoundsInt(min, new Vector3Int(max.x - min.x + 1, max.y - min.y + 1, max.z - min.z + 1));
            }
        }

        /// <summary>
        /// A null tile clears the cell.
        /// </summary>
        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile == null)
                tiles.Remove(position);
            else
                tiles[position] = tile;
        }

        public bool HasTile(Vector3Int position)
        {
            return tiles.ContainsKey(position);
        }

        public void ClearAllTiles()
        {
            tiles.Clear();
        }

        /// <summary>
        /// The bounds already follow the set tiles, so there is nothing left to shrink.
        /// </summary>
        public void CompressBounds()
        {
        }
    }

    /// <summary>
    /// A collider over the tiles of the Tilemap on its object: each tile is a box of its cell, so a
    /// gap between tiles is not touched.
    /// </summary>
    public class TilemapCollider2D : Collider2D
    {
        private Tilemap Tiles => GetComponent<Tilemap>();

        public override Bounds bounds
        {
            get
            {
                BoundsInt cells = Tiles.cellBounds;
                Vector3 size = cells.size;
                return new Bounds(transform.position + cells.position + size * 0.5f, size);
            }
        }

        internal override bool OverlapsCircle(Vector2 point, float radius)
        {
            Tilemap tiles = Tiles;
            Vector3 origin = transform.position;

            for (int x = Mathf.FloorToInt(point.x - radius - origin.x); x <= Mathf.FloorToInt(point.x + radius - origin.x); x++)
            {
                for (int y = Mathf.FloorToInt(point.y - radius - origin.y); y <= Mathf.FloorToInt(point.y + radius - origin.y); y++)
                {
                    Bounds cell = new Bounds(origin + new Vector3(x + 0.5f, y + 0.5f, 0f), Vector3.one);

                    if (tiles.HasTile(new Vector3Int(x, y, 0)) && Physics2D.BoxTouchesCircle(cell, point, radius))
                        return true;
                }
            }

            return false;
        }
    }
}
