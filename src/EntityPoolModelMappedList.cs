/*
 * Picks pool models for a shared pool and for per-tile-name mappings. A non-empty
 * ScriptableObjectResource wins, and a directly referenced model is the fallback.
 */
using System;
using Assets.Scripts.Engine;
using UnityEngine;

public class EntityPoolModelMappedList : ScriptableObject
{
    public ScriptableObjectResource SharedPool;
    public EntityPoolModel SharedDirectReferencePool;
    public TileNamePoolMapping[] TileMappings;

    public EntityPoolModel GetSharedPool()
    {
        // If the resource is non-empty but its asset is not an EntityPoolModel, the cast yields
        // null instead of falling back.
        if(!SharedPool.IsEmpty)
            return SharedPool.Asset as EntityPoolModel;
        else
            return SharedDirectReferencePool;
    }

    public EntityPoolModel GetPoolModelByTileName(string tileName)
    {
        // If tile names repeat, the first mapping wins; a name with no match returns null.
        for (var i = 0; i < TileMappings.Length; i++)
            if (TileMappings[i].TileName == tileName)
                return TileMappings[i].GetPool();

        return null;
    }

    [Serializable]
    public class TileNamePoolMapping
    {
        public string TileName;
        public ScriptableObjectResource PoolResource;
        public EntityPoolModel PoolModel;

        public EntityPoolModel GetPool()
        {
            if (!PoolResource.IsEmpty)
                return PoolResource.Asset as EntityPoolModel;
            else
                return PoolModel;
        }
    }
}
