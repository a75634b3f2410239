using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Holds a dictionary of textures keyed by PicType and implements IDisposable so instances can be
/// used in a using block.
/// </summary>
public class GeneralTexture: IDisposable
{

    Dictionary<PicType,Texture2D>  textures= new Dictionary<PicType, Texture2D> ();


    public GeneralTexture(List<GeneralModel> generals){
     
    }

    #region IDisposable implementation

    public void Dispose ()
    {
      
    }

    #endregion
	
}
