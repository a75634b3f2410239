/*
 * Describes one battle skill (its kind, area shape and size, cost, name, description and a raw
 * parameter list) parsed once from a JsonObject and then read through properties. The range array
 * decides which of length, radius and width receive values, and cost, length and radius can be
 * changed afterwards through setters.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using SimpleJson;


public class BattleSkill {
    /// <summary>
    /// Numbering starts at 1, so the integer codes run from Damage=1 to StatusUp=6 and are cast
    /// directly; an out-of-range code still casts without error.
    /// </summary>
    public enum Type : int {
        Damage = 1,
        Recovery,
        StatusDown,
        DamageAndStatusDown,
        Charge,
        StatusUp,
    }

    /// <summary>
    /// Circle=1, All=2, Line=3 and All2=4, matching the first entry of the range array.
    /// </summary>
    public enum RangeFigure : int {
        Circle = 1,
        All,
        Line,
        All2,
    }


    int _id;
    Type _type;
    RangeFigure _rangeFigure;
    int _cost;
    List<object> _parameters;

    float _length;
    float _radius;

    float _width;
    
    string _name;
    string _desc;

    /// <summary>
    /// A default skill that does Damage over a Line of length 2, with width, radius and cost left
    /// at 0.
    /// </summary>
    public BattleSkill()
    {
        _type = Type.Damage;
        _rangeFigure = RangeFigure.Line;;
        _length = 2.0f;
    }

    public BattleSkill(JsonObject data)
    {
        _id = System.Convert.ToInt32(data["id"]);        
        _type = (Type)System.Convert.ToInt32(data["type"]);
        List<object>rangeArray = (List<object>)data["range"];
        _rangeFigure = (RangeFigure)System.Convert.ToInt32(rangeArray[0]);
        switch (_rangeFigure) {
            case RangeFigure.Circle:
                _length = System.Convert.ToSingle(rangeArray[1]);
                _radius = System.Convert.ToSingle(rangeArray[2]);
                break;
            case RangeFigure.Line:
                _length = System.Convert.ToSingle(rangeArray[2]);
                _width = System.Convert.ToSingle(rangeArray[1]);;
                break;
        }
        _cost = System.Convert.ToInt32(data["cost"]);
        _name = System.Convert.ToString(data["name"]);
        _desc = System.Convert.ToString(data["info"]);

        // Stored as the parsed list itself, not a copy, and handed out unchanged through
        // parameters.
        _parameters = (List<object>)data["params"];
    }

    #region getter/setter
    public int id {
        get {
            return _id;
        }
    }

    public Type type {
        get {
            return _type;
        }
    }

    public bool isRecovery {
        get {
            return _type == Type.Recovery;
        }
    }

    public RangeFigure rangeFigure {
        get {
            return _rangeFigure;
        }
    }

    public int cost {
        get {
            return _cost;
        }
        set {
            _cost = value;
        }
    }

    public List<object> parameters {
        get {
            return _parameters;
        }
    }

    public float length {
        get {
            return _length;
        }
        set {
            _length = value;
        }
    }

    public float radius {
        get {
            return _radius;
        }
        set {
            _radius = value;
        }
    }

    public float width {
        get {
            return _width;
        }
    }   
    #endregion


    public string name {
        get {
            return _name;
        }
    }

    public string desc {
        get {
            return _desc;
        }
    }
    #region toString
    /// <summary>
    /// Lists the id, type, range figure and the three dimensions, leaving out cost, name and
    /// description.
    /// </summary>
    public string ToString()
    {
        return "_id:" + _id +  ",_type:" + _type +  ",_rangeFigure:" +_rangeFigure +  ",_length:" + _length +  ",_radius:" + _radius +  ",_width:" + _width;
    }

    #endregion
}
