/*
 * Named position that XML writes as type HSMPointPosition, with its name as an attribute; Unity
 * serializes the name but hides it in the inspector.
 */
using System;
using System.Xml;
using System.Xml.Serialization;


namespace HSMEditor
{
	[Serializable(), XmlType(TypeName = "HSMPointPosition")]
	public class NamedPosition
	{
		[UnityEngine.SerializeField()]
		[UnityEngine.HideInInspector()]
		private string m_name = string.Empty;

		public NamedPosition()
		{
		}

		[XmlAttribute()]
		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}
	}
}
