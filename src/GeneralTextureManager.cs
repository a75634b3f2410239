using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Resolves general portraits to relative resource paths and passes requests to
/// NetworkResourceLoader, first checking a static dictionary of held textures keyed by picture id,
/// size and max-level flag. All state is static and shared by every caller. The size names "png"
/// and "up" select a png extension, any other size jpg.
/// </summary>
public class GeneralTextureManager
{
    public GeneralTextureManager() {
       
    }

    public static string baseUrl="http://data.example/";
    static Dictionary<string,Texture2D> cache=new Dictionary<string,Texture2D>();

    public static bool CacheEnabled = true;
    static Dictionary<string,Texture2D> textures=new Dictionary<string,Texture2D>();

    static Dictionary<string, int> refCount=new Dictionary<string,int>();


    public static string getUri(string picId,string size,bool isMaxLevel,string ext="jpg")
    {
       
        // Example: picId "12", size "up", ext "png" gives "up/12.png"; isMaxLevel does not affect
        // the result.
        return  string.Format("{0}/{1}.{2}", size,  picId, ext); 
    }

    public static string getUri(GeneralModel gen,string type){
        var ext="jpg";
        switch(type){
            case "png":
            case "up":
            ext="png";
            break;
        }
        return getUri(gen.pic,type,false,ext);
    }

    public static string[] getLocalPath(string picId,string size,bool isMaxLevel)
    {
        var path=new string[3];
        // path[0] is the directory, path[1] the file name and path[2] their join; e.g. size "s",
        // picId "12" and max level give "generals/s", "12_max.jpg" and "generals/s/12_max.jpg"
        // where the separator is '/'.
        path[0]="generals"+  System.IO.Path.DirectorySeparatorChar+size;  //zi directory, in which to save the image.
        path[1] = picId  + (isMaxLevel ? "_max" : string.Empty) + ".jpg";
        path[2] =path[0] + System.IO.Path.DirectorySeparatorChar + path[1];

        return path;
    }



    static string getGeneralTextureKey(string picId,string type,bool isMax){
        // Max level appends "_0", otherwise "_1": picId "12", size "s", not max gives "12_s_1".
        return picId+"_"+ type+(isMax?"_0":"_1");
    }




    /// <summary>
    /// Gets the General texture, if texture is not loaded, requests it from the network resource loader.
    /// </summary>
    /// <param name="general">General.</param>
    public static void getTexture(GeneralModel general,string size,System.Action<Texture2D> cb){
        getTexture(general.pic,size,general.isMaxLevel(),cb);

    }

    public static void release(Texture2D tex){
    }

    public static void  getTexture(string picId, string size, bool isMaxLevel, System.Action <Texture2D> cb )
    {
        var key=getGeneralTextureKey(picId,size,isMaxLevel);
   
        // A held texture reaches cb synchronously, before this method returns, and its refCount
        // entry is incremented.
        if(textures.ContainsKey(key)){        
            cb.Invoke(textures[key]);   
            refCount[key]++;
            return;
        }

        var ext="jpg";
        switch(size){
            case "png":
            case "up":
            ext="png";
            break;

        }
            


        var picUri=getUri(picId,size,isMaxLevel,ext);
        NetworkResourceLoader.Instance.GetResource(picUri, cb, true);
    }

    static void setCache(string key,Texture2D t){


        if(!CacheEnabled){
        return; }
        if (cache.ContainsKey(key))
        {
            cache[key] = t;
        }
        else
        {
            cache.Add(key, t);
        }
    }

    public static void clearCache(){
        cache.Clear();
    }







   
}
