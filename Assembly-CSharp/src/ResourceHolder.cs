/*
 * Owns one loaded asset and releases it with Resources.UnloadAsset when disposed, so a using block
 * can bound the asset's lifetime.
 */
using System;
using UnityEngine;

public class ResourceHolder : IDisposable
{
    private UnityEngine.Object m_resource;
    private bool m_bDisposed = false;

    public ResourceHolder(UnityEngine.Object resource)
    {
        this.m_resource = resource;
    }

    public void Dispose()
    {
        // Second and later calls do nothing, and a null resource is only marked as disposed.
        if (!m_bDisposed)
        {
            if (this.m_resource != null)
            {
                Resources.UnloadAsset(this.m_resource);
            }

            this.m_resource = null;
            this.m_bDisposed = true;
        }
    }
}
