using UnityEngine;


/// <summary>
/// An interface for the methods implemented by `AssetBundle`, allowing methods to be mocked and 
/// used deterministically in games. This is because `AssetBundle` has static methods and is therefore
/// not passed into methods as a parameter.
/// </summary>
public interface IAssetBundle
{
	/// <summary>
	/// Keep these signatures matching AssetBundle so a thin wrapper can forward calls and mocks
	/// stay swappable.
	/// </summary>
	GameObject Instantiate(string assetName);
	Object Load(string assetName);
	Object Load(string assetName, System.Type typeInfo);
	Object[] LoadAll();
	Object[] LoadAll(System.Type typeInfo);
}
