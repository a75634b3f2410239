/*
 * Keeps a game object and an empty view table for UI controllers. MainUIController only passes its
 * game object to the base, and init, OnMessage and reg have empty bodies.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Lanvario
{
	public class UIController
	{
		protected GameObject gameObject;
		protected Dictionary<string,object> views = new Dictionary<string, object>();
		
		public UIController(GameObject go)
		{
			gameObject = go;
		}
		
		public void init()
		{
		}
		
		public void OnMessage()
		{	
		}
		
		public void reg(string name)
		{	
		}  
	}
	
	
	public class MainUIController:UIController
	{
		public MainUIController(GameObject go):base(go)
		{
			
		}
	}
	
	
}
