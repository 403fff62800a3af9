using System;
using UnityEngine;

public static class UnityHierarchyTraversal
{
	/// <summary>
	/// Visits the root and then every transform below it, each parent before its children.
	/// </summary>
	public static void DepthFirstAllEntities(Transform root, Action<Transform> visit)
	{
		visit(root);
		for (int i = 0; i < root.childCount; ++i)
		{
			DepthFirstAllEntities(root.GetChild(i), visit);
		}
	}
}
