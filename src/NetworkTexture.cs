/*
 * Wraps one resource load as a disposable handle. Execture starts the load through
 * NetworkResourceLoader and yields until the callback fires; after that, texture holds the result.
 * Dispose destroys the texture only if it was created from disk or network data. A texture that
 * arrives after Dispose is destroyed at once.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class NetworkTexture : IDisposable
{
    public NetworkTexture(string url)
    {
        _url = url;
    }

    /// <summary>
    /// 同步和不同步的问题
    /// 即便是单线程也需要考虑某些逻辑不同步的问题
    /// 逻辑执行了这些不知道准确性，原子性，固要Execture完成才能调用
    /// </summary>
    bool _isDone = false;
    Texture2D _texture = null;
    NetworkResourceLoader.ResourceSource _source = NetworkResourceLoader.ResourceSource.Unknow;
    string _url = string.Empty;
    bool _disposed = false;

    public bool isDone
    {
        get { return _isDone; }
    }
    public Texture2D texture
    {
        get
        {
            return _texture;
        }
    }
    public IEnumerator Execture()
    {
        NetworkResourceLoader.Instance.GetResource(_url,(tex,s)=> {
            
            if (!_disposed)
            {
                _texture = tex;
                _source = s;
            }
            else
            {
                ReleaseTexture(tex,s);
            }

            _isDone = true;
        });

        // isDone is set even when the load failed, so texture can be null afterwards.
        while (!_isDone)
            yield return null;
    }
   
    /// <summary>
    /// 响应每个singletexture声明周期事件
    /// </summary>
    public void Dispose()
    {
        // Calls after the first do nothing.
        if (_disposed)
            return;

        _disposed = true;
        
        if (_texture != null)
        {
            ReleaseTexture(_texture,_source);
            _texture = null;
        }

        GC.SuppressFinalize(this);
    }

    void ReleaseTexture(Texture2D tex,NetworkResourceLoader.ResourceSource source)
    {
        if (source == NetworkResourceLoader.ResourceSource.Disk || source == NetworkResourceLoader.ResourceSource.Net)
        {//都是实例出来的才要destroy
            UnityEngine.GameObject.Destroy(tex);
        }
        
    }
}
