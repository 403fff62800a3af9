/*
 * Adds the prefab to load and a display title to a bundle description; Title falls back to the
 * prefab name while the stored title is empty.
 */
using UnityEngine;

[System.Serializable] public class AssetDescription : BundleDescription
{
    [SerializeField] private string m_prefabName;
    public string PrefabName
    {
        get { return m_prefabName; }
        set { m_prefabName = value; }
    }

    public string Title { 
        get {
            return m_title.Length > 0 ? m_title : m_prefabName;
        }
        set {
            m_title = value;
        }
    }

    [SerializeField] private string m_title = string.Empty;
}
