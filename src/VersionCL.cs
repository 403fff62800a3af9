using UnityEngine;

/// <summary>
/// Build version data, loaded once from Resources; an instance with field defaults when the asset is
/// missing, so this never returns null.
/// </summary>
public class VersionCL : ScriptableObject
{
	public const string c_assetPath = "VersionCL";

	public string Region
	{
		get
		{
			return m_region;
		}
	}

	public static VersionCL GetDefaultResource()
	{
		if (m_loadedResource == null)
		{
			m_loadedResource = Resources.Load(c_assetPath) as VersionCL;

			if (m_loadedResource == null)
			{
				m_loadedResource = ScriptableObject.CreateInstance<VersionCL>();
			}
		}

		return m_loadedResource;
	}

	[SerializeField]
	private string m_region = string.Empty;

	private static VersionCL m_loadedResource = null;
}
