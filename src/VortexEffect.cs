/*
 * Vortex image effect using the same distortion call as the twirl, differing only in its larger
 * default radius.
 */
using UnityEngine;

/// <summary>
/// Runs in edit mode too, so changes to the fields show without entering play mode.
/// </summary>
[ExecuteInEditMode]
[AddComponentMenu ("Image Effects/Displacement/Vortex")]
public class VortexEffect : ImageEffectBase
{
	public Vector2 radius = new Vector2 (0.4F, 0.4F);
	public float angle = 50;
	public Vector2 center = new Vector2 (0.5F, 0.5F);

	// Called by camera to apply image effect
	void OnRenderImage (RenderTexture source, RenderTexture destination)
	{
		ImageEffects.RenderDistortion (material, source, destination, angle, center, radius);
	}
}
