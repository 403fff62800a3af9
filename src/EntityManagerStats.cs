/*
 * Snapshot of pool usage filled by EntityManager.GenerateStats.
 */
using System.Collections.Generic;

public class EntityManagerStats
{
    /// <summary>
    /// Pool stats.
    /// </summary>
    public class PoolStats
    {
        public string Name;
        public int ActiveCount;
        public int HighestActiveCount;
        public int Capacity;
        public int Overflow;
        public float CapacityUsed;
        public bool WasPreallocated;
    }

    public int ActiveEntityCount;

    /// <summary>
    /// Pool statistics.
    /// </summary>
    public Dictionary<EntityPoolController, PoolStats> Pools = new Dictionary<EntityPoolController, PoolStats>();
}
