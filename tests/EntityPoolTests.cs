/*
 * Tests EntityManager pools. A pool model, either from the EntityManager prefab's settings or
 * allocated directly, fills an inactive group of entities under PoolTransform. Spawn takes an
 * entity from the group or grows it, returning null when the pool can't grow. Recycle deactivates
 * an entity, moves it back to its group and adjusts the active count that GenerateStats reports.
 * Pools are also reached through resources and their ids, cached resources, tile mappings and
 * asynchronous allocation, and dropped again by the various deallocation calls.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Entity pools: the EntityManager of Pools/EntityManager fills the pools of its settings' models.
public class EntityPoolTests : PlayerTest
{
    /// <summary>
    /// The bullet prefab that serves as the pool key throughout these tests.
    /// </summary>
    private static GameObject Bullet
    {
        get { return (GameObject)Resources.Load("Pools/Bullet"); }
    }

    [Fact]
    public void ManagerPoolsTheModelAndSpawnsGrowsAndRecycles()
    {
        // Instantiating the manager prefab preallocates its model's pool, here two bullets in the
        // Bullet Group.
        Object.Instantiate(Resources.Load("Pools/EntityManager"));
        Transform group = EntityManager.PoolTransform.FindChild("Model Pool/Bullet Group");
        Assert.Equal(2, group.childCount);
        Assert.True(EntityManager.ManagesEntity(Bullet));

        // Three spawns from a pool of two: the third grows the group to 3.
        GameObject first = EntityManager.Spawn(Bullet, new Vector3(1, 2, 3));
        EntityManager.Spawn(Bullet);
        EntityManager.Spawn(Bullet);
        Frames(1);
        Assert.True(first.activeSelf);
        Assert.Equal(new Vector3(1, 2, 3), first.transform.position);
        Assert.Equal(3, group.childCount);
        Assert.Equal(3, EntityManager.GetActiveCount(Bullet));

        // Recycling deactivates the entity, puts it back under its group, lowers the active count,
        // and the next Spawn reuses that very object.
        EntityManager.Recycle(first);
        Assert.False(first.activeSelf);
        Assert.Same(group, first.transform.parent);
        Assert.Equal(2, EntityManager.GetActiveCount(Bullet));
        Assert.Same(first, EntityManager.Spawn(Bullet));

        // Capacity is 3 after growing, Overflow counts the one entity beyond the two preallocated,
        // and CapacityUsed is 3 / 2 = 1.5.
        EntityManagerStats stats = EntityManager.GenerateStats((EntityPoolModel)Resources.Load("Pools/Model"));
        EntityManagerStats.PoolStats bullets = new List<EntityManagerStats.PoolStats>(stats.Pools.Values)[0];
        Assert.Equal(3, bullets.ActiveCount);
        Assert.Equal(3, bullets.HighestActiveCount);
        Assert.Equal(3, bullets.Capacity);
        Assert.Equal(1, bullets.Overflow);
        Assert.Equal(1.5f, bullets.CapacityUsed);
        Assert.True(bullets.WasPreallocated);
    }

    [Fact]
    public void ExhaustedPoolGivesNullAndEachRecycleCountsOnce()
    {
        // This pool of two does not grow, so a third Spawn gives null.
        EntityManager.Allocate(Bullet, 2, 0);
        GameObject first = EntityManager.Spawn(Bullet);
        GameObject second = EntityManager.Spawn(Bullet);
        Assert.Null(EntityManager.Spawn(Bullet));

        List<string> events = new List<string>();
        EntityController entity = first.GetComponent<EntityController>();
        // The about event sees the entity still active, while the did event sees it already
        // inactive.
        entity.AboutToRecycleEvent += e => events.Add("about " + e.gameObject.activeSelf);
        entity.DidRecycleEvent += e => events.Add("did " + e.gameObject.activeSelf);
        EntityManager.Recycle(first);
        // Recycling the same entity twice fires the events and lowers the count only once.
        EntityManager.Recycle(first);
        Assert.Equal(new[] { "about True", "did False" }, events);
        Assert.Equal(1, EntityManager.GetActiveCount(Bullet));
        Assert.Same(first, EntityManager.Spawn(Bullet));
        Assert.Null(EntityManager.Spawn(Bullet));

        // A pooled child goes back to its pool; the unpooled root holding it is destroyed.
        GameObject holder = new GameObject("Holder");
        second.transform.parent = holder.transform;
        EntityManager.RecursiveRecycle(holder);
        Frames(1);
        // Unity's bool conversion is false for destroyed objects: after the frame the holder is
        // gone, while the bullet survives back in its group.
        Assert.False(holder);
        Assert.True(second);
        Assert.Equal("Bullet Group", second.transform.parent.name);
        Assert.Equal(1, EntityManager.GetActiveCount(Bullet));

        // RecycleAll returns every entity, so both bullets can be spawned again before the pool
        // runs out.
        EntityManager.RecycleAll();
        Assert.Equal(0, EntityManager.GetActiveCount(Bullet));
        Assert.NotNull(EntityManager.Spawn(Bullet));
        Assert.NotNull(EntityManager.Spawn(Bullet));
        Assert.Null(EntityManager.Spawn(Bullet));
    }

    [Fact]
    public void ResourcesSpawnThroughPoolsLinkedToTheirIds()
    {
        PrefabResource resource = ((EntityPoolModel)Resources.Load("Pools/Model")).Prefabs[0].PrefabResource;
        GameObject spawned = EntityManager.Spawn(resource, Vector3.zero, Quaternion.identity);
        Assert.Equal("Bullet(Clone)", spawned.name);
        // The pool this resource spawns from holds 10 entities, and spawning by its Id uses the
        // same pool.
        Assert.Equal(10, spawned.transform.parent.childCount);
        Assert.Equal(spawned.transform.parent, EntityManager.Spawn(resource.Id, Vector3.zero, Quaternion.identity).transform.parent);
        // An unknown Id gives null and a log line naming the Id.
        Assert.Null(EntityManager.Spawn(resource.Id + 1, Vector3.zero, Quaternion.identity));
        Assert.Contains("EntityManager : Unable to spawn resource Id " + (resource.Id + 1), Log);

        // A cached resource allocates its own pool and frees it only once nothing is spawned from it.
        GameObject rock = new GameObject("Rock");
        CachedResource cached = new CachedResource(rock);
        cached.Load();
        Assert.True(EntityManager.ManagesEntity(rock));
        GameObject spawnedRock = cached.Instantiate();
        // The first Unload keeps the pool because spawnedRock is still out; only after it is
        // recycled does Unload free the pool and clear LoadedResource.
        cached.Unload();
        Assert.True(EntityManager.ManagesEntity(rock));
        EntityManager.Recycle(spawnedRock);
        cached.Unload();
        Assert.False(EntityManager.ManagesEntity(rock));
        Assert.Null(cached.LoadedResource);
    }

    [Fact]
    public void TileMappingsPickModelsThatAllocateAndDeallocate()
    {
        EntityPoolModelMappedList tiles = (EntityPoolModelMappedList)Resources.Load("Pools/Tiles");
        EntityPoolModel model = (EntityPoolModel)Resources.Load("Pools/Model");
        // Sand and Grass map to the model, while Snow has no mapping and gives null.
        Assert.Same(model, tiles.GetSharedPool());
        Assert.Same(model, tiles.GetPoolModelByTileName("Sand"));
        Assert.Same(model, tiles.GetPoolModelByTileName("Grass"));
        Assert.Null(tiles.GetPoolModelByTileName("Snow"));

        EntityManager.AllocatePoolModel(model);
        Assert.True(EntityManager.ManagesEntity(Bullet));
        EntityManager.DeallocatePoolModel(model);
        Assert.False(EntityManager.ManagesEntity(Bullet));
        // The pool's group is destroyed by the next frame, so the lookup finds nothing.
        Frames(1);
        Assert.Null(EntityManager.PoolTransform.FindChild("Model Pool"));

        // Async population registers the pool only once every entity exists.
        EntityManager.Instance.BlockAsync = true;
        EntityManager.Instance.StartCoroutine(EntityManager.AllocatePoolModelAsync(model));
        // BlockAsync holds the coroutine, so after two frames the pool isn't registered yet.
        Frames(2);
        Assert.False(EntityManager.ManagesEntity(Bullet));
        EntityManager.Instance.BlockAsync = false;
        Frames(5);
        Assert.True(EntityManager.ManagesEntity(Bullet));
        Assert.Equal(2, EntityManager.PoolTransform.FindChild("Model Pool/Bullet Group").childCount);
        Assert.NotNull(EntityManager.Spawn(model.Prefabs[0].PrefabResource.Id, Vector3.zero, Quaternion.identity));

        // A spawn while the pool fills makes a pool that the model's then grows.
        EntityManager.DeallocatePoolModel(model);
        EntityManager.Instance.BlockAsync = true;
        EntityManager.Instance.StartCoroutine(EntityManager.AllocatePoolModelAsync(model));
        Frames(1);
        // This spawn happens while the async fill is held, so the test checks that the finished
        // pool still serves the model's Id and counts both spawned bullets.
        EntityManager.Spawn(Bullet);
        EntityManager.Instance.BlockAsync = false;
        Frames(5);
        Assert.NotNull(EntityManager.Spawn(model.Prefabs[0].PrefabResource.Id, Vector3.zero, Quaternion.identity));
        Assert.Equal(2, EntityManager.GetActiveCount(Bullet));
    }

    [Fact]
    public void DeallocationDropsOnlyThePoolsItIsAskedFor()
    {
        Object.Instantiate(Resources.Load("Pools/EntityManager"));
        GameObject rock = new GameObject("Rock");
        EntityManager.Allocate(rock, 1, 0);
        EntityManager.Spawn(Bullet);

        // Only the rock pool, allocated directly, is dropped; the bullet pool from the manager's
        // model stays.
        EntityManager.DeallocateUnmanagedPools();
        Assert.False(EntityManager.ManagesEntity(rock));
        Assert.True(EntityManager.ManagesEntity(Bullet));
        // With one bullet spawned from the model's pool, Deallocate gives false; DeallocateAll
        // then removes every pool.
        Assert.False(EntityManager.Deallocate(Bullet));

        Assert.True(EntityManager.DeallocateAll());
        Assert.False(EntityManager.ManagesEntity(Bullet));
        Frames(1);
        Assert.Null(EntityManager.PoolTransform.FindChild("Rock Group"));
        Assert.Null(EntityManager.PoolTransform.FindChild("Model Pool/Bullet Group"));
    }

    [Fact]
    public void ManagerMadeOnDemandFromItsPrefabPoolsOnce()
    {
        // Reading PoolTransform makes the manager from its prefab; it has one child, whose first
        // group holds 4 entities.
        Transform manager = EntityManager.PoolTransform.parent;
        Assert.Equal("EntityManager", manager.name);
        Assert.Equal(1, manager.childCount);
        Assert.Equal(4, EntityManager.PoolTransform.GetChild(0).GetChild(0).childCount);
    }

    [Fact]
    public void RecyclingNothingOnlyLogs()
    {
        EntityManager.Spawn(Bullet);
        // Recycling null changes nothing but writes the log line checked below.
        EntityManager.Recycle(null);
        Assert.Contains("Ciemna dupa", Log);
    }
}
