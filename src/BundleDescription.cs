using System;
using UnityEngine;

[Serializable]
public class BundleDescription
{
	[SerializeField]
	string m_path = string.Empty;   //bundle path relative to the global bundle location
	/// <summary>
	/// Virtual, so derived descriptions can override how the path is read or stored.
	/// </summary>
	public virtual string Path 
	{
		get { return m_path; }
		set { m_path = value; }
	}
}
