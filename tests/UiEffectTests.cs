/*
 * Checks UI and debug helpers against the recording engine. Each test builds objects by hand or
 * from Resources prefabs and drives the helper directly, or through reflection for non-public
 * members. It then compares vertex lists, Recorder.Calls or captured log lines. Numbers turns a
 * recorded call string into its numeric values, and Vertices makes identical starting vertices so
 * results read as offsets from a known point.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The UI and debug helpers: vertex effects of UI labels, a camera's image effects, appearance states, the FPS display
// and its memory log, the debug log and gizmo arrows.
public class UiEffectTests : PlayerTest, System.IDisposable
{
    // The debug log's settings are statics of the game: back to their defaults.
    void System.IDisposable.Dispose()
    {
        DebugUtils.Level = DebugUtils.ReportLevel.Error;
        DebugUtils.DebugLogOverride = true;
        DebugUtils.IsConsoleLogEnabled = false;
        DebugUtils.IsBufferLogEnabled = false;
        // Re-implementing IDisposable makes this the Dispose the test runner calls, so the base
        // Dispose, which unhooks the log handler, has to be called here.
        Dispose();
    }

    private static float[] Numbers(string call)
    {
        // The pattern takes an optional sign, digits, a fraction and an exponent, parsed with the
        // invariant culture. Digits inside names count too, so "Pass0" yields 0. For
        // "GUI.TextArea((64, 64, 160, 24), FPS: 0.00 (0.00ms))" it gives 64, 64, 160, 24, 0, 0.
        return Regex.Matches(call, @"-?\d+(\.\d+)?(E-?\d+)?").Select(m => float.Parse(m.Value, CultureInfo.InvariantCulture)).ToArray();
    }

    private static List<UIVertex> Vertices(int count)
    {
        List<UIVertex> verts = new List<UIVertex>();
        for (int i = 0; i < count; i++)
        {
            verts.Add(new UIVertex { position = new Vector3(10, 10, 0), color = Color.white });
        }
        return verts;
    }

    [Fact]
    public void BestFitOutlineShadowsTheTextTowardEachCornerUnderIt()
    {
        GameObject label = new GameObject("Label");
        label.AddComponent<Text>();
        BestFitOutline outline = label.AddComponent<BestFitOutline>();
        outline.effectDistance = new Vector2(2, 1);
        List<UIVertex> verts = Vertices(1);

        outline.ModifyVertices(verts);

        // With distance (2, 1), the one vertex at (10, 10) gains four copies at (12, 11), (12, 9),
        // (8, 11) and (8, 9), placed before it in effectColor. The original comes last and stays
        // white.
        Assert.Equal(new[] { 12f, 11, 12, 9, 8, 11, 8, 9, 10, 10 }, verts.SelectMany(v => new[] { v.position.x, v.position.y }));
        Assert.Equal(new[] { outline.effectColor, outline.effectColor, outline.effectColor, outline.effectColor, Color.white }, verts.Select(v => v.color));
    }

    [Fact]
    public void LetterSpacingSpreadsEachLineAboutItsAlignment()
    {
        GameObject label = new GameObject("Label");
        Text text = label.AddComponent<Text>();
        text.text = "abc\nde";
        text.fontSize = 40;
        text.alignment = TextAnchor.MiddleCenter;
        label.AddComponent<LetterSpacing>().spacing = 10;
        List<UIVertex> verts = Vertices(6 * 4);

        // Each line is centred: "abc" puts its quads' first vertices at 6, 10 and 14 about x = 10,
        // and "de" puts them at 8 and 12.
        label.GetComponent<LetterSpacing>().ModifyVertices(verts);

        // 4 units between letters; the line break's quad stays where it was.
        Assert.Equal(new[] { 6f, 10, 14, 10, 8, 12 }, Enumerable.Range(0, 6).Select(i => verts[i * 4].position.x));
        // The other corners of a quad move with it, so the first quad's fourth vertex is also at
        // 6.
        Assert.Equal(6f, verts[3].position.x);
    }

    [Fact]
    public void ImageEffectsDrawTheCameraImageThroughTheirMaterialsWithTheirOwnSettings()
    {
        GameObject eye = (GameObject)Object.Instantiate(Resources.Load("Camera/Effects"));
        ImageEffectBase[] effects = eye.GetComponentsInChildren<ImageEffectBase>();
        PropertyInfo material = typeof(ImageEffectBase).GetProperty("material", BindingFlags.Instance | BindingFlags.NonPublic);

        // As the engine does after the camera renders: each effect in turn, from the camera's image to the screen (null).
        // The material each asks of its base is named after it, so the recorded calls show whose it is.
        RenderTexture source = new RenderTexture { name = "Image" };
        for (int i = 0; i < effects.Length; i++)
        {
            ((Material)material.GetValue(effects[i])).name = effects[i].GetType().Name;
            RenderTexture destination = i + 1 < effects.Length ? new RenderTexture { name = "Pass" + i } : null;
            effects[i].GetType().GetMethod("OnRenderImage", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(effects[i], new object[] { source, destination });
            // Each pass's output feeds the next one, chaining Image to Pass0 to Pass1.
            source = destination;
        }

        Assert.Equal(new[]
        {
            "ImageEffects.RenderDistortion(TwirlEffect, Image, Pass0, 90, (0.25, 0.75), (0.3, 0.3))",
            "ImageEffects.RenderDistortion(VortexEffect, Pass0, Pass1, -30, (0.5, 0.5), (0.1, 0.2))",
            "Graphics.Blit(Pass1, null, SepiaToneEffect)"
        }, Recorder.Calls);
    }

    [Fact]
    public void AppearanceStatesClearTheirRivalsApplyTheirParentFirstAndSwapTheirNodes()
    {
        Transform button = ((GameObject)Object.Instantiate(Resources.Load("Camera/Appearance"))).transform;
        GameObject plain = button.FindChild("Plain").gameObject;
        GameObject glow = button.FindChild("Glow").gameObject;
        UILabelLocalised caption = button.FindChild("Caption").GetComponent<UILabelLocalised>();
        Assert.True(plain.activeSelf);
        Assert.False(caption.enabled);

        button.FindChild("Selected").GetComponent<UIAppearanceState>().Apply();
        Assert.False(plain.activeSelf);
        Assert.True(glow.activeSelf);
        Assert.True(caption.enabled);
        // Filtering to Animation calls leaves any other recorded calls out of the comparison.
        Assert.Equal(new[] { "Animation.Rewind(Glow)", "Animation.Play(Glow)" }, Recorder.Calls.Where(c => c.StartsWith("Animation.")));

        button.FindChild("Pressed").GetComponent<UIAppearanceState>().Apply();
        Assert.False(glow.activeSelf);
        Assert.True(caption.enabled);

        // Clearing Selected disables the caption even though Pressed was applied after it.
        button.FindChild("Selected").GetComponent<UIAppearanceState>().Clear();
        Assert.False(caption.enabled);
    }

    [Fact]
    public void FpsShowsTheFrameRateMeasuredOverEachThirtyFrames()
    {
        new GameObject("Stats").AddComponent<FPS>();
        Frames(29);
        // Before the thirtieth frame no window has closed, so both figures show zero.
        Assert.Equal("GUI.TextArea((64, 64, 160, 24), FPS: 0.00 (0.00ms))", Recorder.Calls.Last());

        Frames(1);
        // The first window counts from startup; the two figures are shown rounded to hundredths.
        float[] shown = Numbers(Recorder.Calls.Last());
        // shown[4] is frames per second and shown[5] is milliseconds per frame. Thirty frames at
        // shown[5] ms took shown[5]·30/1000 s, which must be positive and no more than the time
        // since startup.
        Assert.InRange(shown[5] * 30 / 1000, 0.0001f, Time.realtimeSinceStartup + 0.001f);
        // The two figures are reciprocals, so fps × ms = 1000, with slack for rounding each to
        // hundredths; for example, 10.00 fps goes with 100.00 ms.
        Assert.Equal(1000, shown[4] * shown[5], 0.006 * (shown[4] + shown[5]));
    }

    [Fact]
    public void FpsLogsTheMemoryOfEachKindItsFlagsName()
    {
        Object.Instantiate(Resources.Load("Camera/Stats"));
        new Mesh { vertices = new Vector3[4], triangles = new int[6] };
        Frames(1);

        // 4 vertices of 12 bytes and 6 indices of 4.
        Assert.Equal(2, Log.Count);
        Assert.Equal("Mesh: 72 bytes", Log[0]);
        // Mono's used memory varies from run to run, so only a positive whole byte count is
        // required.
        Assert.Matches(@"^MonoUsed: [1-9]\d* bytes$", Log[1]);
    }

    [Fact]
    public void DebugLogReachesTheConsoleAndTheBufferAtTheLevelsTheReportLevelAdmits()
    {
        new GameObject("Console").AddComponent<ConsoleScript>();
        DebugUtils.DebugLogOverride = false;
        DebugUtils.Level = DebugUtils.ReportLevel.ErrorWarning;
        DebugUtils.IsConsoleLogEnabled = true;
        DebugUtils.IsBufferLogEnabled = true;
        // The buffer may already hold earlier lines, so only the text after its current length is
        // compared.
        int buffered = new DebugUtils().BufferLog.Length;

        // At ErrorWarning the debug line is dropped while the warning and the fatal pass; at None
        // even the error is dropped.
        DebugUtils.LogDebug("hidden {0}", 1);
        DebugUtils.LogWarn("careful {0}", 2);
        DebugUtils.LogFatal("broken");
        DebugUtils.Level = DebugUtils.ReportLevel.None;
        DebugUtils.LogError("silenced");

        // Each line is "<UTC time> - <message>".
        string[] lines = new DebugUtils().BufferLog.Substring(buffered).Split(System.Environment.NewLine, System.StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal(new[] { "careful 2", "broken" }, lines.Select(line => line.Substring(line.IndexOf(" - ") + 3)));
        // Log must equal the buffered lines, time prefix included, so the console receives exactly
        // the same text.
        Assert.Equal(lines, Log);
    }

    [Fact]
    public void ArrowsLieFlatToTheCurrentCameraWithTheirHeadAtTheTarget()
    {
        new GameObject("Eye", typeof(Camera)).transform.rotation = Quaternion.Euler(0, 90, 0);
        GizmosExtensions.DrawArrow(Vector3.zero, new Vector3(0, 0, 10));

        // The camera looks along x: the shaft, its two side rays and the head's barbs all keep x = 0.
        List<float[]> rays = Recorder.Calls.Select(Numbers).ToList();
        // Numbers reads each ray as six values, two vectors of x, y, z, so ray[0] and ray[3] are
        // their x parts.
        Assert.Equal(5, rays.Count);
        Assert.All(rays, ray => Assert.True(ray[0] == 0 && ray[3] == 0));
        // The second ray starts 0.01 off the shaft and spans the full 10 along z.
        Assert.Equal(new[] { 0f, 0.01f, 0, 0, 0, 10 }, rays[1]);
        Assert.Equal(new[] { 0f, 0, 10 }, rays[4].Take(3));
        // The barb's z part is −0.25·cos 25° ≈ −0.2266, a barb 0.25 long pointing back 25° off the
        // shaft, checked to four places.
        Assert.Equal(-0.25f * Mathf.Cos(25 * Mathf.Deg2Rad), rays[4][5], 4);
    }
}
