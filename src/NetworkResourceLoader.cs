/*
 * Loads textures for relative URIs from three sources in turn: the built-in Resources folder, a
 * file cache under cacheDir, and the network at baseUrl. The public entry points start the
 * loadResource coroutine, which reports the texture and its source through a callback. Network
 * downloads are written back into the cache by saveFile. The story and picture helpers only build
 * URIs in fixed folder layouts before calling GetResource.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System;
using System.Runtime.InteropServices;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// 加载http资源
/// 依次从内置资源、文件缓存、网络加载
/// 注意文件名大小写敏感，stage1_1和Stage1_1是不同的文件
/// </summary>
public class NetworkResourceLoader : MonoBehaviour
{
    public static NetworkResourceLoader Instance;

    public static bool EnableLog = true;

    /// <summary>
    /// Uses the server config's picture URL when one is set, and a built-in default otherwise.
    /// Every network URL is this prefix followed by the URI.
    /// </summary>
    public static String baseUrl
    {
        get
        {
            ServerCfg cfg = ServerCfg.Instance;
            if (cfg != null && !string.IsNullOrEmpty(cfg.picUrl))
                return cfg.picUrl;
            return ("http://images.example/");
        }
    }
    /// <summary>
    /// Starts empty; while unset, cache paths resolve relative to the process working directory.
    /// </summary>
    public static String cacheDir = string.Empty;

    #region Unity Events
    void Awake()
    {
        Instance = this;

        Debug.LogWarning("Application.persistentDataPath: " + Application.persistentDataPath);
    }
    #endregion
    public void GetResource(string uri, System.Action<Texture2D> cb, bool useFileCache = true)
    {
        StartCoroutine(loadResource(uri, (tex) =>
        {
            cb(tex);
        }, useFileCache));
    }

    public void GetResource(string uri, System.Action<Texture2D,ResourceSource> cb, bool useFileCache = true)
    {
        StartCoroutine(loadResource(uri, cb, useFileCache));
    }

    /// <summary>
    /// Adapter that drops the source argument for callers that only need the texture.
    /// </summary>
    public IEnumerator loadResource(string uri, System.Action<Texture2D> cb, bool useFileCache)
    {
        yield return StartCoroutine(loadResource(uri, (tex, source)=> {
            cb(tex);
        },useFileCache));
    }

    public IEnumerator loadResource(string uri,System.Action<Texture2D,ResourceSource> cb,bool useFileCache)
    {
        if (string.IsNullOrEmpty(uri))
            throw new NullReferenceException("uri");

        string[] paths = uri.Split('/');
        yield return null;

        // The URI is rejoined with the platform separator for the cache path, while the network
        // URL keeps the original URI.
        var relatePath = string.Join(Path.DirectorySeparatorChar.ToString(), paths);
        // Resources paths take no extension, so the last four characters are cut, which fits a
        // three-letter extension. For example, 'bg/12.jpg' becomes 'images/bg/12' on a slash
        // separator.
        string localResourcePath = "images/" + relatePath.Substring(0, relatePath.Length - 4); //去除最后的.png

        //也要注意大小写敏感..
        DateTime startTime = DateTime.UtcNow;
        ResourceRequest rr = Resources.LoadAsync<Texture2D>(localResourcePath);
        yield return rr;

        var tex = rr.asset as Texture2D;
        if(EnableLog)
        Util.Log("localResourcePath: " + localResourcePath + " "+tex);
        if (tex != null)
        {
            yield return null;

            if(EnableLog)
            Util.Log("[ResourceLoader]buildin cache loaded:{0} {1} ms", localResourcePath, (DateTime.UtcNow - startTime).TotalMilliseconds);
            cb(tex,ResourceSource.Asset);
            yield break;
        }

        //2. From File Cache
        string localPath = Path.Combine(cacheDir, relatePath);
        if (useFileCache)
        {            
            WWW fileWWW = new WWW("file://" + localPath);
            yield return fileWWW;

            // A missing cache file shows up as a WWW error, and the load falls through to the
            // network.
            if (string.IsNullOrEmpty(fileWWW.error))
            {
                if(EnableLog)
                Util.Log("[ResourceLoader]file cache loaded:{0} {1} ms", localPath, (DateTime.UtcNow - startTime).TotalMilliseconds);
                tex = fileWWW.textureNonReadable;
                cb(tex,ResourceSource.Disk);
                fileWWW.Dispose();
                yield break;
            }

            fileWWW.Dispose();
        }

        string url = baseUrl + (uri);

        DateTime s = DateTime.UtcNow;
        WWW www = new WWW(url);
        yield return www;

        // On a download failure the callback still runs, with a null texture and Net as the
        // source, so callers must handle null.
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogWarning(string.Format("load resource error:{0} url:{1}", www.error, url));            
            cb(null, ResourceSource.Net);
            www.Dispose();
            yield break;
        }

        if(EnableLog)
        Util.Log("[ResourceLoader]www file loaded:{0} {1} ms", url, (DateTime.UtcNow - startTime).TotalMilliseconds);
        tex = www.textureNonReadable;
        cb(tex,ResourceSource.Net);

        yield return null;

        // save file 
        byte[] data = www.bytes;
        // Only non-empty downloads are cached, and only when useFileCache is set, so that a later
        // call can take the disk path.
        if (data != null && data.Length > 0 && useFileCache)
        {
            DateTime saveStartTime = DateTime.UtcNow;
            saveFile(paths, www.bytes);
            if(EnableLog)
            Util.Log("[ResourceLoader]save file:{0} {1} ms", uri, (DateTime.UtcNow - saveStartTime).TotalMilliseconds);
        }

        www.Dispose();
    }

    public enum ResourceSource
    {
        Unknow,
        Asset,
        Disk,
        Net,
    }
    /// <summary>
    /// 快捷请求大图片用
    /// </summary>
    public void GetStoryPic( int picId, System.Action<Sprite> cb)
    {
        // Story pictures use the URI 'bg/<id>.jpg' and go through the same lookup; id 7 first
        // looks for images/bg/7 in Resources.
        const string uriFormat = "bg/{0}.jpg";
        string url = string.Format(uriFormat, picId);
        GetResource(url, (tex) =>
        {
            if(EnableLog && tex != null)
            Debug.Log("texture size:" + tex.width + "," + tex.height);
            cb(tex != null ? Util.TextureToSprite(tex) : null);
        });
    }

    public void GetStoryPic(int picId, System.Action<Texture2D> cb)
    {
        const string uriFormat = "bg/{0}.jpg";
        string url = string.Format(uriFormat, picId);
        GetResource(url, cb);
    }

    public void GetWzPic(int wzId, string type,int index, System.Action<Texture2D> cb)
    {
        string uriFormat = string.Empty;
        switch (type)
        {
            case "title":
                uriFormat = "story/title/";
                break;
            case "root":
                uriFormat = "story/root/";
                break;
            case "head":
                uriFormat = "story/head/";
                break;
            case "stage":
                uriFormat = "story/stage/";
                break;
            case "generals":
                uriFormat = "story/generals/";
                break;
            // Unknown types return without ever calling cb.
            default: return;
        }

        string url;

        // Only the stage type appends the index. With wzId 3 and index 2 this gives
        // 'story/stage/3_2.png', while 'head' with wzId 3 gives 'story/head/3.png'.
        if (type == "stage")
        {
            url = uriFormat + wzId.ToString() + "_" + index + ".png";
        }
        else
        {
            url = uriFormat + wzId.ToString() + ".png";
        }

        GetResource(url, cb);
    }

    public void GetWzPic(string pic, string type, int index, System.Action<Texture2D> cb)
    {
        string uriFormat = "story/stage/";

        String url = uriFormat + pic.ToString() + ".png";
        GetResource(url, cb);
    }

    public bool saveFile(string[] paths, byte[] bytes)
    {
        DateTime s = DateTime.UtcNow;

        // The directory is every segment except the last, placed under cacheDir: paths {bg, 7.jpg}
        // give the directory cacheDir/bg and the file cacheDir/bg/7.jpg. The loader passes the URI
        // split on '/', which matches the path it reads back.
        string fileDir = Path.Combine(cacheDir, String.Join(Path.DirectorySeparatorChar.ToString(), paths, 0, paths.Length - 1));
        string filePath = Path.Combine(fileDir, paths.Last());

        Debug.LogWarning("[ResourceLoader] try save file:" + fileDir + filePath);

        bool success = true;
        FileStream fs = null;
        try
        {
            // Missing directories are created, and File.Create truncates and overwrites an
            // existing file.
            if (!Directory.Exists(fileDir))
                Directory.CreateDirectory(fileDir);
            fs = File.Create(filePath);
            fs.Write(bytes, 0, bytes.Length);
        }
        catch (Exception e)
        {
            success = false;
            Debug.LogError(e.Message);
            return false;
        }
        finally
        {
            if (fs != null)
                fs.Close();

            if(EnableLog)
            Debug.Log("[ResourceLoader] savefile:" + filePath + " result:" + success + " time: " + (DateTime.UtcNow - s).TotalMilliseconds + " ms");
        }

        return true;
    }

    public byte[] loadFile(string relate_filename)
    {
        string path = Path.Combine(cacheDir, relate_filename);
        if (!File.Exists(path))
            return null;
        if(EnableLog)
        Debug.Log("load file:" + path);
        return File.ReadAllBytes(path);
    }
}
