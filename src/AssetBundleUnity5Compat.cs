/*
 * Extension methods that give bundle code one fixed set of load calls, each passed straight to the
 * matching AssetBundle member with nothing else done. The overloads that take no type ask for
 * UnityEngine.Object, so any asset matching the name qualifies, whatever its kind.
 */
using System;
using UnityEngine;

/// <summary>
/// The bundle calls of the project, forwarded to the Unity 5 members of AssetBundle.
/// </summary>
public static class AssetBundleUnity5Compat
{
    public static UnityEngine.Object Unity5Compat_LoadAsset(this AssetBundle bundle, string name)
    {
        return bundle.LoadAsset(name, typeof(UnityEngine.Object));
    }

    public static UnityEngine.Object Unity5Compat_LoadAsset(this AssetBundle bundle, string name, Type type)
    {
        return bundle.LoadAsset(name, type);
    }

    public static UnityEngine.Object[] Unity5Compat_LoadAllAssets(this AssetBundle bundle)
    {
        return bundle.LoadAllAssets(typeof(UnityEngine.Object));
    }

    public static UnityEngine.Object[] Unity5Compat_LoadAllAssets(this AssetBundle bundle, Type type)
    {
        return bundle.LoadAllAssets(type);
    }

    public static AssetBundleRequest Unity5Compat_LoadAssetAsync(this AssetBundle bundle, string name, Type type)
    {
        return bundle.LoadAssetAsync(name, type);
    }
}
