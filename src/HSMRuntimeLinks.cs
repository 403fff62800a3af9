/*
 * Runtime form of state links: each link holds its source and destination points and a live
 * IHSMState destination instead of a name. A holder keeps the links in a list that starts empty.
 */
using System.Collections.Generic;
using UnityEngine;
using HSM;

public class HSMRuntimeLinks
{
    public HSMRuntimeLinks()
    {
        Links = new List<HSMRuntimeLink>();
    }

    public List<HSMRuntimeLink> Links { get; set; }
}

public class HSMRuntimeLink
{
    public int SourcePoint;
    public int DestinationPoint;
    public IHSMState DestinationEntity;

    public HSMRuntimeLink(int sourcePoint, int destinationPoint, IHSMState destinationEntity)
    {
        this.SourcePoint = sourcePoint;
        this.DestinationPoint = destinationPoint;
        this.DestinationEntity = destinationEntity;
    }

    /// <summary>
    /// Gets the destination prioirty of this link
    /// </summary>
    /// <value>The destination prioirty.</value>
    public int DestinationPriority
    {
        // Reads the destination's UpdatePriority at each access, so a null DestinationEntity
        // throws a NullReferenceException here.
        get { return this.DestinationEntity.UpdatePriority; }
    }
}
