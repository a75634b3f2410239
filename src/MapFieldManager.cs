/*
 * Models the home map as an isometric tile grid. For each tile it stores a screen position and the
 * building occupying it, alongside fixed building slots and the current map's obstacles. The
 * constructor derives the tile projection from mapInfo, fills the grid, defines the slots, loads
 * the obstacles, builds a path finder over the grid and registers itself as the static instance.
 * Callers mark and free rectangles of tiles and convert between tile coordinates and positions.
 */
using UnityEngine;
using System.Collections.Generic;

public class MapFieldManager
{
    public Vector2[,] Tiles
    {
        get { return m_Tiles; }
        set { m_Tiles = value; }
    }

    public CoordInfo[] SpaceCoords
    {
        get { return m_SpaceCoords; }
        set { m_SpaceCoords = value; }
    }

    public Building[,] BuildingCoords
    {
        get { return m_BuildingCoords; }
        set { m_BuildingCoords = value; }
    }

    public MapInfo mapInfo
    {
        get { return mMapInfo; }
    }

    public float halfWidth { get { return W; } }
    public float halfHeight { get { return H; } }

    /// <summary>
    /// Returns the most recently constructed manager, or null if none has been built.
    /// </summary>
    public static MapFieldManager Instance()
    {
        return s_instance;
    }

    private Vector2[,] m_Tiles;
    private CoordInfo[] m_SpaceCoords;
    private Building[,] m_BuildingCoords;
    private MapInfo mMapInfo;
    private static MapFieldManager s_instance;
    private PathFinder mPathFinder;

    /// <summary>
    /// Projected tile offsets: W = side·cos(degree) and H = side·sin(degree). A side of 20 at 30
    /// degrees gives W ≈ 17.32 and H = 10.
    /// </summary>
    private float W;
    private float H;

    public MapFieldManager(MapInfo mapInfo)
    {
        s_instance = this;
        mMapInfo = mapInfo;
        H = mMapInfo.tileSideLength * Mathf.Sin(Mathf.Deg2Rad * mMapInfo.degree);
        W = mMapInfo.tileSideLength * Mathf.Cos(Mathf.Deg2Rad * mMapInfo.degree);
        // The tiles must exist first, because the slots and the obstacles index m_Tiles and
        // m_BuildingCoords.
        InitTiles();//初始化地图瓦块
        InitSpace();//初始化预留坟场空间

        LoadBlockBuilding();
        mPathFinder = new PathFinder(this);

    }

    /// <summary>
    /// find path by x and y
    /// </summary>
    public List<PathFinder.MapNode> FindPath(int sX, int sY, int eX, int eY)
    {
        return mPathFinder.FindPath(new PathFinder.MapNode(sX, sY), new PathFinder.MapNode(eX, eY));
    }

    /// <summary>
    /// find path by position
    /// </summary>
    public List<Vector3> FindPath(Vector2 start, Vector2 end)
    {
        // Float coordinates are truncated to tiles, so (19, 15.5) becomes (19, 15). Each node
        // returned is mapped to its tile position, with z set to 0.
        List<PathFinder.MapNode> pathNodes = mPathFinder.FindPath(new PathFinder.MapNode((int)start.x, (int)start.y), new PathFinder.MapNode((int)end.x, (int)end.y));
        List<Vector3> posPath = new List<Vector3>();
        foreach (var node in pathNodes)
        {
            posPath.Add(m_Tiles[node.X, node.Y]);
        }
        return posPath;
    }

    /// <summary>
    /// 添加建筑物
    /// </summary>
    public void AddBuilding(Building building, CoordInfo coordInfo)
    {
        // Marks the half-open rectangle from x to x+width and from y to y+height, overwriting any
        // occupant. A cell outside the grid throws IndexOutOfRangeException.
        for (var x = coordInfo.x; x < coordInfo.x + coordInfo.width; x++)
        {
            for (var y = coordInfo.y; y < coordInfo.y + coordInfo.height; y++)
            {
                m_BuildingCoords[x, y] = building;
            }
        }
    }

    /// <summary>
    /// 移出建筑物
    /// </summary>
    public void RemoveBuilding(CoordInfo coordInfo)
    {
        for (var x = coordInfo.x; x < coordInfo.x + coordInfo.width; x++)
        {
            for (var y = coordInfo.y; y < coordInfo.y + coordInfo.height; y++)
            {
                // Clears every cell of the rectangle, including obstacle cells beneath it.
                m_BuildingCoords[x, y] = null;
            }
        }
    }

    //获取坐标点对应的瓦块坐标
    public Vector2 PositionToTile(Vector2 pos)
    {
        Vector2 fromOrg = pos - mMapInfo.orginalPoint;
        // Inverts InitTiles: with fromOrg = ((y−x)W, −(x+y)H), this line gives x and the next
        // gives y. The int casts truncate toward zero, so points between tile corners fall to the
        // index nearer the origin.
        int x = (int)(-fromOrg.x * 0.5f / W - fromOrg.y * 0.5f / H);
        int y = (int)((fromOrg.x + x * W) / W);
        return new Vector2(x, y);
    }

    public Vector2 TileToPosition(int x, int y)
    {
        return m_Tiles[x, y];
    }

    /// <summary>
    /// 初始化瓦块
    /// </summary>
    private void InitTiles()
    {
        m_Tiles = new Vector2[mMapInfo.fieldWidth, mMapInfo.fieldHeight];
        m_BuildingCoords = new Building[mMapInfo.fieldWidth, mMapInfo.fieldHeight];
        for (int x = 0; x < mMapInfo.fieldWidth; x++)
        {
            for (int y = 0; y < mMapInfo.fieldHeight; y++)
            {
                // Raising x moves a tile left and down, and raising y moves it right and down.
                // Tile (1,0) lies at origin + (−W, −H) and tile (0,1) at origin + (W, −H).
                m_Tiles[x, y] = mMapInfo.orginalPoint + new Vector2((y - x) * W, (-x - y) * H);
            }
        }
    }

    /// <summary>
    /// 初始化预留区位置
    /// </summary>
    private void InitSpace()
    {
        // Slot 0 holds SHIELD buildings, and other buildings use their location as the slot index.
        // The largest indices, 30 and 25, need a field of at least 31 by 26 tiles.
        m_SpaceCoords = new CoordInfo[]{
            new CoordInfo(mMapInfo,m_Tiles[30,13]  , new CoordInfo.Coord(30 , 13),new Vector2(4f,5f)),//0  //魔法塔
            new CoordInfo(mMapInfo,m_Tiles[11,11] , new CoordInfo.Coord(11,11),new Vector2(8,8)),//1  //主城
            new CoordInfo(mMapInfo,m_Tiles[5,10]  , new CoordInfo.Coord(5 , 10),new Vector2(4,4)),//2  
            new CoordInfo(mMapInfo,m_Tiles[5,15]  , new CoordInfo.Coord(5 , 15),new Vector2(4,4)),//3  
            new CoordInfo(mMapInfo,m_Tiles[15,20] , new CoordInfo.Coord(15 , 20),new Vector2(4,4)),//4  
            new CoordInfo(mMapInfo,m_Tiles[10,20] , new CoordInfo.Coord(10 , 20),new Vector2(4,4)),//5  
            new CoordInfo(mMapInfo,m_Tiles[15,5]  , new CoordInfo.Coord(15 , 5),new Vector2(4,4)),//6  
            new CoordInfo(mMapInfo,m_Tiles[10,5]  , new CoordInfo.Coord(10 , 5),new Vector2(4,4)),//7  
            new CoordInfo(mMapInfo,m_Tiles[5,5]   , new CoordInfo.Coord(5 , 5),new Vector2(4,4)),//8  
            new CoordInfo(mMapInfo,m_Tiles[5,0]   , new CoordInfo.Coord(5 , 0),new Vector2(4,4)),//9  
            new CoordInfo(mMapInfo,m_Tiles[5,20]  , new CoordInfo.Coord(5 , 20),new Vector2(4,4)),//10 
            new CoordInfo(mMapInfo,m_Tiles[10,0]  , new CoordInfo.Coord(10 , 0),new Vector2(4,4)),//11 
            new CoordInfo(mMapInfo,m_Tiles[15,0]  , new CoordInfo.Coord(15 , 0),new Vector2(4,4)),//12 
            new CoordInfo(mMapInfo,m_Tiles[0,15]  , new CoordInfo.Coord(0 , 15),new Vector2(4,4)),//13 
            new CoordInfo(mMapInfo,m_Tiles[0,10]  , new CoordInfo.Coord(0 , 10),new Vector2(4,4)),//14 
            new CoordInfo(mMapInfo,m_Tiles[0,5]   , new CoordInfo.Coord(0 , 5),new Vector2(4,4)),//15 
            new CoordInfo(mMapInfo,m_Tiles[10,25] , new CoordInfo.Coord(10 , 25),new Vector2(4,4)),//16 
            new CoordInfo(mMapInfo,m_Tiles[15,25] , new CoordInfo.Coord(15 , 25),new Vector2(4,4)),//17 
            new CoordInfo(mMapInfo,m_Tiles[20,5]  , new CoordInfo.Coord(20 , 5),new Vector2(4,4)),//18 
            new CoordInfo(mMapInfo,m_Tiles[20,20] , new CoordInfo.Coord(20 , 20),new Vector2(4,4)),//19 
            new CoordInfo(mMapInfo,m_Tiles[20,25] , new CoordInfo.Coord(20 , 25),new Vector2(4,4)),//20 
            new CoordInfo(mMapInfo,m_Tiles[25,25] , new CoordInfo.Coord(25 , 25),new Vector2(4,4)),//21 
            new CoordInfo(mMapInfo,m_Tiles[25,20] , new CoordInfo.Coord(25 , 20),new Vector2(4,4)),//22
            new CoordInfo(mMapInfo,m_Tiles[30,25] , new CoordInfo.Coord(30 , 25),new Vector2(4,4))//23
        };
    }

    /// <summary>
    /// Clears only the obstacle cells, so player buildings stay in place. It then marks each
    /// rectangle listed for the current map id in the obstacles data.
    /// </summary>
    public void LoadBlockBuilding()
    {
        ClearBlockBuilding();
        SimpleJson.JsonObject json = Util.loadJson<SimpleJson.JsonObject>("obstacles");
        Debug.Log("map id:" + mMapInfo.mapID);
        SimpleJson.JsonArray ja = json[mMapInfo.mapID] as SimpleJson.JsonArray;
        for (int i = 0; i < ja.Count; i++)
        {
            SimpleJson.JsonObject jData = ja[i] as SimpleJson.JsonObject;
            // Convert.ToInt16 throws OverflowException for a value outside the Int16 range.
            int x = System.Convert.ToInt16(jData["x"]);
            int y = System.Convert.ToInt16(jData["y"]);
            int w = System.Convert.ToInt16(jData["w"]);
            int h = System.Convert.ToInt16(jData["h"]);
            Building building = new Building();
            building.type = BuildTypes.OBSTACLE;
            CoordInfo coordInfo = new CoordInfo(mMapInfo, m_Tiles[x, y], new CoordInfo.Coord(x, y), new Vector2(w, h));
            AddBuilding(building, coordInfo);
        }
    }

    private void ClearBlockBuilding()
    {
        for (int i = 0; i < mMapInfo.fieldWidth; i++)
        {
            for (int j = 0; j < mMapInfo.fieldHeight; j++)
            {
                Building temp = m_BuildingCoords[i, j];
                if (temp != null && temp.type == BuildTypes.OBSTACLE)
                {
                    m_BuildingCoords[i, j] = null;
                }
            }
        }
    }
}
