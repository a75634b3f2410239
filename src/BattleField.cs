/*
 * Scene component that stores a field type and pinch-zoom limits, 8 to 20 by default; Start and
 * Update are empty.
 */
using UnityEngine;

public class BattleField : MonoBehaviour
{
	[SerializeField]
	private FieldType m_fieldType; 
	
	private enum FieldType
	{
		Field_Normal = 0,
		Field_Custom = 1,
	}

    [SerializeField]
    private float m_pinchZoomMax = 20f;

    [SerializeField]
    private float m_pinchZoomMin = 8f;
   
    void Start()
	{
	}

	void Update()
	{
		
	}
}
