using UnityEngine;

/// <summary>
/// Serialized so its values can be edited in the Unity inspector on HomeController.
/// </summary>
[System.Serializable]
public class MapInfo
{
    /// <summary>
    /// 地图ID
    /// </summary>
    public string mapID;

    /// <summary>
    /// 屏幕左上角对应的地图坐标
    /// </summary>
    public Vector2 orginalPoint;

    /// <summary>
    /// 地图瓦块横向数量
    /// </summary>
    public int fieldWidth;

    /// <summary>
    /// 地图瓦块纵向数量
    /// </summary>
    public int fieldHeight;

    /// <summary>
    /// 地图瓦块的边长
    /// </summary>
    public int tileSideLength;

    /// <summary>
    /// 地图斜角度数
    /// </summary>
    public float degree;

}
