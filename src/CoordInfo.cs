/*
 * Holds a map item's tile coordinates, size and origin, and derives its screen center and draw
 * depth from the map's tile geometry.
 */
using UnityEngine;

//存储xy轴，与位置信息
public class CoordInfo {

    public CoordInfo(MapInfo mapInfo, Vector2 orginal, Coord coords, Vector2 size) {
		_mapInfo = mapInfo;
		this.orginal = orginal;
        x = coords.x;
        y = coords.y;
        width = (int)size.x;
        height = (int)size.y;
        Vector2 center = this.center;
        // Depth falls as the center moves up, so a center y of 300 gives depth 700. It is fixed at
        // construction and does not follow later changes to width or origin.
        depth = 1000 - (int)center.y;
    }
	private MapInfo _mapInfo;
    private int _x;
    public int x {
        get {
            return _x;
        }
        set {
            _x = value;
        }
    }
    private int _y;
    public int y {
        get {
            return _y;
        }
        set {
            _y = value;
        }
    }
    private int _width;
    public int width {
        get {
            return _width;
        }
        set {
            _width = value;
        }
    }
    private int _height;
    public int height {
        get {
            return _height;
        }
        set {
            _height = value;
        }
    }
    //深度
    public int depth {
        get;
        private set;
    }
    
    //原点
    private Vector2 _orginal;
    public Vector2 orginal {
        get {
            return _orginal;
        }
        set {
            _orginal = value;
        }
    }
    //中心点
    public Vector2 center {
        get {
            Vector2 center = orginal;
            // The center is the origin moved down by width × tileSideLength × sin(degree); width
            // 2, side 50 and degree 30 give a 50-unit drop.
            float range = width * _mapInfo.tileSideLength * Mathf.Sin(Mathf.Deg2Rad * _mapInfo.degree);
            return center - new Vector2(0, range);
        }
    }

    public class Coord {
        public int x;
        public int y;

        public Coord(int x, int y) {
            this.x = x;
            this.y = y;
        }
    }
}
