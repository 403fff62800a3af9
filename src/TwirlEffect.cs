/*
 * Camera image effect that twirls the rendered frame by handing its public fields to the shared
 * distortion routine.
 */
using UnityEngine;

/// <summary>
/// Runs in edit mode too, so changes to the fields show without entering play mode.
/// </summary>
[ExecuteInEditMode]
[AddComponentMenu ("Image Effects/Displacement/Twirl")]
public class TwirlEffect : ImageEffectBase {
	public Vector2 radius = new Vector2(0.3F, 0.3F);
	public float angle = 50;
	public Vector2 center = new Vector2(0.5F, 0.5F);

	// Called by camera to apply image effect
	void OnRenderImage (RenderTexture source, RenderTexture destination) {
		ImageEffects.RenderDistortion (material, source, destination, angle, center, radius);
	}
}
