/*
 * Holds one table of localised strings that XmlSerializer reads from and writes to XML, with each
 * entry stored as ID and text attributes. LoadTable deserialises a table from XML text and then
 * builds its lookup dictionary. Only that path builds the dictionary, so GetTextStrings returns
 * null on a table made any other way.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public class LanguageStringEntry
{
    [XmlAttribute]
    public string   ID;

    [XmlAttribute]
    public string   stringValue;
}

[XmlType("LanguageStringTable")]
public class LanguageStringTable
{ 
    private string                          m_language;
    private string                          m_id;
    private string                          m_category;

    [XmlIgnore]
    private Dictionary<string, string>      m_textStrings;

    public List<LanguageStringEntry>        Entries;

    public LanguageStringTable() 
    {
        Entries = new List<LanguageStringEntry>();
    }

    private void BuildIndex()
    {
        // Keys are lower-cased and the dictionary also ignores case, so IDs such as "Title" and
        // "TITLE" collide. The first entry is kept and later ones are skipped rather than
        // throwing.
        m_textStrings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach(LanguageStringEntry entry in Entries)
        {
			string keyID = entry.ID.ToLowerInvariant();
			if (m_textStrings.ContainsKey(keyID))
			{
                continue;
			}
            
			m_textStrings.Add(keyID, entry.stringValue);
        }
    }

    public Dictionary<string, string>    GetTextStrings() { return m_textStrings; }

    [XmlAttribute]
    public string Language  { get { return m_language; } set { m_language = value; } }

    [XmlAttribute]
    public string ID        { get { return m_id; } set { m_id = value; } }

    [XmlAttribute]
    public string Category  { get { return m_category; } set { m_category = value; } }

    public static void SerializeToXML(LanguageStringTable table, string filePath)
    {
        System.Xml.Serialization.XmlSerializer writer = new System.Xml.Serialization.XmlSerializer(typeof(LanguageStringTable));

        System.IO.TextWriter file = new System.IO.StreamWriter(filePath);
        writer.Serialize(file, table);
        file.Close();
    }

	/// <summary>
	/// resourceString is the XML text itself, not a path.
	/// </summary>
	public static LanguageStringTable LoadTable(string resourceString)
	{
		System.Xml.Serialization.XmlSerializer serializer =  new System.Xml.Serialization.XmlSerializer( typeof(LanguageStringTable));
		System.IO.StringReader file = new System.IO.StringReader(resourceString);
		LanguageStringTable table = serializer.Deserialize(file) as LanguageStringTable; 
		file.Close();

        if(table != null)
        {
            table.BuildIndex();
        }

        return table;
	}
}
