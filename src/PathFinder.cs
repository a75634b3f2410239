/*
 * Finds a grid path between two map nodes with an A*-style search over the building grid of a
 * MapFieldManager. _FindPath takes the open node with the lowest F and moves it to the closed
 * list. It opens or re-costs up to eight neighbouring cells and stops once a node at the end
 * coordinates is in the open list. FindPath then follows Parent links back from that node and
 * reverses them. Both lists are shared instance state that FindPath clears afterwards, so calls
 * must not overlap.
 */
using UnityEngine;
using System.Collections.Generic;

public class PathFinder
{
    /// <summary>
    /// Cost of one move, used for G and as the unit that H is scaled by; diagonal and straight
    /// steps cost the same.
    /// </summary>
    public const int STEP = 10;
    private MapFieldManager mMapFieldMgr;

    /// <summary>
    /// 待选择列表
    /// </summary>
    private List<MapNode> mOpenTabel = new List<MapNode>();

    /// <summary>
    /// 关闭选择列表
    /// </summary>
    private List<MapNode> mCloseTabel = new List<MapNode>();

    public PathFinder(MapFieldManager mMgr)
    {
        mMapFieldMgr = mMgr;
    }

    /// <summary>
    /// 寻找路径
    /// </summary>
    /// <param name="start">起始结点</param>
    /// <param name="end">结束结点</param>
    public List<MapNode> FindPath(MapNode start, MapNode end)
    {
        // Collects nodes from the end backwards and stops before the start. For example, start
        // (0,0) and end (2,0) via (1,0) adds (2,0), then (1,0), whose parent matches start. After
        // Reverse the list is [(1,0),(2,0)].
        List<MapNode> list = new List<MapNode>();
        MapNode result = _FindPath(start, end);
        while (true)
        {
            if (result != null)
            {
                list.Add(result);
            }
            else
            {
                // A null result means the open list ran out without reaching the end, and the
                // returned list stays empty.
                Debug.Log("no path find!:from(" + start.X + "," + start.Y + ") to (" + end.X + "," + end.Y + ")");
                break;
            }
            if (result.Parent == null)
            {
                break;
            }
            if (result.Parent.X == start.X && result.Parent.Y == start.Y)
            {
                break;
            }
            result = result.Parent;
        }
        list.Reverse();

        // The lists live on the instance, so clearing them lets the next call start empty.
        mOpenTabel.Clear();
        mCloseTabel.Clear();

        return list;
    }

    /// <summary>
    /// 寻路算法
    /// </summary>
    private MapNode _FindPath(MapNode start, MapNode end)
    {
        // The start node keeps its default G and H of zero and no parent.
        mOpenTabel.Add(start);
        while (mOpenTabel.Count > 0)
        {
            MapNode node = MinFNode(mOpenTabel);
            // Moving the node to the closed list stops SurroundNodes from offering it again.
            mOpenTabel.Remove(node);
            mCloseTabel.Add(node);

            // Neighbours are new MapNode objects each time, so FoundNode is given the node already
            // in the open list.
            List<MapNode> nodes = SurroundNodes(node);
            for (int i = 0; i < nodes.Count; i++)
            {
                if (Exists(mOpenTabel, nodes[i]))
                {
                    FoundNode(node, GetNode(mOpenTabel, nodes[i]));
                }
                else
                {
                    NotFoundNode(node, end, nodes[i]);
                }
            }

            // The search returns as soon as the end cell is opened, not when it is expanded.
            if (Exists(mOpenTabel, end))
            {
                return GetNode(mOpenTabel, end);
            }
        }
        return GetNode(mOpenTabel, end);
    }

    /// <summary>
    /// 取F值最小的结点
    /// </summary>
    private MapNode MinFNode(List<MapNode> list)
    {
        if (list == null || list.Count == 0)
        {
            Debug.LogError("data error!");
        }
        // Linear scan that keeps the first node with the lowest F, so ties go to the earlier node
        // in the list.
        MapNode node = list[0];
        for (int i = 1; i < list.Count; i++)
        {
            if (list[i].F() < node.F())
            {
                node = list[i];
            }
        }
        return node;
    }

    /// <summary>
    /// 是否在列表中
    /// </summary>
    private bool Exists(List<MapNode> list, MapNode node)
    {
        return Exists(list, node.X, node.Y);
    }

    private bool Exists(List<MapNode> list, int x, int y)
    {
        bool b = false;
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].X == x && list[i].Y == y)
            {
                b = true;
                break;
            }
        }
        return b;
    }

    /// <summary>
    /// 取结点
    /// </summary>
    private MapNode GetNode(List<MapNode> list, MapNode node)
    {
        // Matches by coordinates rather than by reference and returns the first match, or null if
        // there is none.
        MapNode result = null;
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].X == node.X && list[i].Y == node.Y)
            {
                result = list[i];
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// 找到结点
    /// </summary>
    private void FoundNode(MapNode start, MapNode node)
    {
        // Re-parents an open node only when reaching it through start is cheaper. Since every step
        // costs STEP, that means start.G + 10 must be below the node's current G.
        int g = CalcG(start, node);
        if (g < node.G)
        {
            node.Parent = start;
            node.G = g;
        }
    }

    /// <summary>
    /// 未找到结点
    /// </summary>
    private void NotFoundNode(MapNode start, MapNode end, MapNode node)
    {
        // A newly seen cell is costed from the expanding node and added to the open list.
        node.Parent = start;
        node.G = CalcG(start, node);
        node.H = CalcH(end, node);
        mOpenTabel.Add(node);
    }

    /// <summary>
    /// 计算G值
    /// </summary>
    private int CalcG(MapNode start, MapNode node)
    {
        int v1 = STEP;
        // G comes from start, the node being expanded.
        int v2 = start != null ? start.G : 0;
        return v1 + v2;
    }

    /// <summary>
    /// 计算H值
    /// </summary>
    private int CalcH(MapNode end, MapNode node)
    {
        // Straight-line distance truncated to whole cells, times STEP. Offsets 3 and 4 give
        // sqrt(25) = 5, so H = 50. Offsets 1 and 1 give (int)1.41 = 1, so H = 10.
        int v1 = Mathf.Abs(node.X - end.X);
        int v2 = Mathf.Abs(node.Y - end.Y);
        int v3 = (int)Mathf.Sqrt(Mathf.Pow((float)v1, 2) + Mathf.Pow((float)v2, 2));
        return v3 * STEP;
    }

    /// <summary>
    /// 邻近结点
    /// </summary>
    private List<MapNode> SurroundNodes(MapNode node)
    {
        List<MapNode> list = new List<MapNode>();
        for (int x = node.X - 1; x <= node.X + 1; x++)
        {
            for (int y = node.Y - 1; y <= node.Y + 1; y++)
            {
                // Keeps cells inside BuildingCoords that are not blocked and not closed. Cells
                // already in the open list still come back here and go to FoundNode.
                if (x >= 0 && y >= 0
                    && x < mMapFieldMgr.BuildingCoords.GetLength(0) && y < mMapFieldMgr.BuildingCoords.GetLength(1)
                    && !IsBlock(x, y)
                    && !Exists(mCloseTabel, x, y))
                    
                {
                    list.Add(new MapNode(x, y));
                }
            }
        }
        return list;
    }


    // true 是该格子不能移动
    private bool IsBlock(int x, int y)
    {
        bool isBlock = false;

        // A cell blocks only when it holds a building and x is below fieldWidth - 1 and y below
        // fieldHeight - 1, so cells at or past those indices are walkable even with a building.
        isBlock = mMapFieldMgr.BuildingCoords[x, y] != null
            && x < mMapFieldMgr.mapInfo.fieldWidth - 1
            && y < mMapFieldMgr.mapInfo.fieldHeight - 1;

        return isBlock;
    }

    /// <summary>
    /// 地图结点
    /// </summary>
    public class MapNode
    {
        /// <summary>
        /// G and H start at zero and Parent at null until the search sets them.
        /// </summary>
        public MapNode(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }
        /// <summary>
        /// 父结点
        /// </summary>
        public MapNode Parent { get; set; }
        /// <summary>
        /// G值
        /// </summary>
        public int G { get; set; }
        /// <summary>
        /// H值
        /// </summary>
        public int H { get; set; }

        /// <summary>
        /// X坐标
        /// </summary>
        public int X { get; set; }
        /// <summary>
        /// Y坐标
        /// </summary>
        public int Y { get; set; }

        /// <summary>
        /// 取F值
        /// </summary>
        public int F()
        {
            return G + H;
        }
    }

}
