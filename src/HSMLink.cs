/*
 * Serialized link from a numbered exit point to a numbered point on a destination. Unity keeps the
 * destination as a GameObject reference and a name string. XML writes both points and the names as
 * attributes but skips the GameObject.
 */
using System;
using UnityEngine;
using System.Xml.Serialization;
using System.CodeDom.Compiler;

[Serializable()]
public class HSMLink
{
    [SerializeField()]
    private int m_sourceLinkPoint;
    [SerializeField()]
    private int m_destinationLinkPoint;
    [SerializeField()]
    private GameObject m_entity;
	[SerializeField()]
	private string m_endEntity = string.Empty; // HSMStateLogic GameObject name, To be optimized out once we have an effecient way of finding the logic gameobject, removing file compatibility issues

    public HSMLink()
    {
    }

    [XmlAttribute(AttributeName = "SourcePoint")]
    public int SourceLinkPoint
    {
        get { return m_sourceLinkPoint; }
        set { m_sourceLinkPoint = value; }
    }

    /// <summary>
    /// Set only by RefreshDestinationEntityName, from the GameObject's name, or null when there is
    /// none; nothing else here keeps it in step with that object.
    /// </summary>
    [XmlAttribute(AttributeName = "DestName")]
    public string DestinationEntityName { get; set; } // A human readable link...

    [XmlAttribute(AttributeName = "DestPoint")]
    public int DestinationLinkPoint
    {
        get { return m_destinationLinkPoint; }
        set { m_destinationLinkPoint = value; }
    }

    [XmlAttribute()]
    public string DestinationEntity
    {
        get { return (m_endEntity); }
        set { m_endEntity = value; }
    }

    /// <summary>
    /// XML ignores this property, so after an XML round trip only the name strings identify the
    /// destination.
    /// </summary>
    [XmlIgnore()]
    public GameObject InspectableEntity
    {
        get { return m_entity; }
        set { m_entity = value; }
    }

    public void RefreshDestinationEntityName()
    {
        this.DestinationEntityName = this.InspectableEntity != null ? this.InspectableEntity.name : null;
    }

    public Vector3[] BezierPoints
    {
        get;
        set;
    }
}
