/*
 * Key and value string pair that Unity serializes through its two private fields. Both default to
 * empty strings, and the parameterless constructor keeps those defaults.
 */
using UnityEngine;
using System.Xml.Serialization;
using System;

[System.Serializable]
public class HSMDataPair
{
	[SerializeField()]
	private string m_key = string.Empty;
	[SerializeField()]
	private string m_value = string.Empty;

	public HSMDataPair(string key, string value)
	{
		Key = key;
		Value = value;
	}

	public HSMDataPair()
	{
	}

	public string Key
	{
		get { return (m_key); }
		set { m_key = value; }
	}

	public string Value
	{
		get { return (m_value); }
		set { m_value = value; }
	}
}
