using System;
using UnityEngine;

public class QuestId : QuestElement
{
	private static QuestId m_instance = null;

	/// <summary>
	/// The none ID - should not be serialized or referenced.
	/// </summary>
	public static QuestId Instance
	{
		get
		{
			if (m_instance == null)
			{
				// Loaded on first use and cached; if the resource is missing, null is returned and
				// the lookup runs again on every access.
				m_instance = Resources.Load("QuestID_None") as QuestId;
			}

			return m_instance;
		}
	}

	/// <summary>
	/// Hashing by name matches == , which compares names, so equal ids hash the same.
	/// </summary>
	public override Int32 GetHashCode()
	{
		// Use the name - names are the identifiable compenent otherwise.
		return this.name.GetHashCode();
	}

	public override Boolean Equals(object o)
	{
		// Anything that is not a QuestId compares as not equal.
		return Equals(o as QuestId);
	}

	public Boolean Equals(QuestId compareWith)
	{
		return this == compareWith;
	}

	public static Boolean operator == (QuestId a, QuestId b)
	{
		// Unity doesn't use conventional == operators, or Null, so we'd better work this out for ourselves
		
		// If both are null, or both are same instance, return true.
		if (System.Object.ReferenceEquals(a, b))
		{
			return true;
		}
		
		// If one is null, but not both, return false.
		if (((object)a == null) || ((object)b == null))
		{
			return false;
		}
		
		return a.name.Equals(b.name);
	}
	
	public static Boolean operator != (QuestId a, QuestId b)
	{
		return !(a == b);
	}
}
