/*
 * Serializable group holding a name, a tint, an expanded flag and an untyped item list. After
 * Unity deserializes a group whose Id is still -1, it receives an Id taken from a fresh GUID's
 * hash, and its name is reset to "New Group".
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using System;

using HSM;

[Serializable()]
public class HSMGroup : ISerializationCallbackReceiver
{
    private List<object> m_items;

    public HSMGroup()
    {

    }

    public bool Expanded { get; set; }

    public string Name = string.Empty;

    public int Id = -1;

    public Color Tint = new Color(0.2f, 0.2f, 0.2f, 1f);

    public List<object> Items
    {
        get { return m_items; }
        set { m_items = value; }
    }

    #region ISerializationCallbackReceiver implementation
    
    public void OnBeforeSerialize()
    {

    }
    

    public void OnAfterDeserialize()
    {
        if (Id == -1)
        {
            AssignNewId();
        }
    }

    public void AssignNewId()
    {
        var guid = Guid.NewGuid().ToString();
        Id = guid.GetHashCode();
        Name = "New Group";
    }

    #endregion
}
