/*
 * Holds the inspector-assigned colours for day, night, evening and drought, a scene Light, field,
 * weather and light ids, three int-to-string lookup tables and the current battle field and
 * weather objects. Start and Update have empty bodies, so no code shown here reads or changes any
 * of this state.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleFieldManager : MonoBehaviour
{
    [SerializeField]
    private Color m_dayColor;
    [SerializeField]
    private Color m_nightColor;
    [SerializeField]
    private Color m_eveningColor;
    [SerializeField]
    private Color m_droughtColor;
    [SerializeField]
    private Light m_Light;

    private int m_fieldId;
    private int m_weatherId;

    /// <summary>  
    /// 光的类型
    /// </summary>      
    private int m_lightId;
    /// <summary>  
    /// 野地与地图Prefab存储  
    /// </summary>      
    private Dictionary<int, string> m_fieldPrefabDict;
    /// <summary>  
    /// 野地背景音乐的存储
    /// </summary>      
    private Dictionary<int, string> m_fieldBgmDict;
    /// <summary>  
    /// 天气预设存储  
    /// </summary>      
    private Dictionary<int, string> m_weatherPrefabDict;

    /// <summary>  
    /// 当前使用的地图  
    /// </summary>      
    [SerializeField] private BattleField m_currentBattleField;
    private GameObject m_currentWeather;

    // Use this for initialization
    void Start ()
    {
    }
    
    void Update ()
    {
    }
}
