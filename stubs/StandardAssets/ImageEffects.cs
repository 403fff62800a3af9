// Stand-in for the Standard Assets ImageEffects helper: the distortion pass of the twirl and vortex effects, recorded.
using UnityEngine;

public static class ImageEffects
{
    public static void RenderDistortion(Material material, RenderTexture source, RenderTexture destination, float angle, Vector2 center, Vector2 radius)
    {
        Recorder.Add("ImageEffects.RenderDistortion", material, source, destination, angle, center, radius);
    }
}
