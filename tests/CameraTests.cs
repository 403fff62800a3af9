/*
 * Tests the camera rig prefabs under Resources/Camera. Each test instantiates a prefab, lets one
 * frame run so its components start, then drives CameraController.SetCamera with frames read from
 * named child providers. It checks the camera's position, field of view and rotation after stepped
 * frames. Other tests read composed providers directly for parent following, blend ratio, screen
 * aspect and easing, and check CameraFade's plane, alpha and finish callback. Some tests change
 * the static Screen size, so Dispose puts it back.
 */
using System;
using UnityEngine;
using Xunit;

// The camera rig of Resources/Camera: a CameraController on the main camera blending the frames of shot
// providers, the providers that mix other providers, and CameraFade's fade plane.
public class CameraTests : PlayerTest, IDisposable
{
    /// <summary>
    /// Restores the 1280×720 screen that the aspect-ratio test changes, then runs the base cleanup.
    /// </summary>
    void IDisposable.Dispose()
    {
        Screen.width = 1280;
        Screen.height = 720;
        Dispose();
    }

    private static GameObject Load(string path)
    {
        // One frame runs so the prefab's components have started before any frame is read from
        // them.
        GameObject scene = (GameObject)UnityEngine.Object.Instantiate(Resources.Load(path));
        Frames(1);
        return scene;
    }

    private static CameraFrame Shot(GameObject scene, string name)
    {
        // FindChild looks up a direct child by name; its provider's current frame is returned.
        return scene.transform.FindChild(name).GetComponent<CameraFrameProvider>().GetFrame();
    }

    private static void Near(Vector3 expected, Vector3 actual)
    {
        // Compares vectors within 1e-3 and shows the actual vector when the check fails.
        Assert.True((expected - actual).magnitude < 1e-3f, string.Format("was ({0}, {1}, {2})", actual.x, actual.y, actual.z));
    }

    [Fact]
    public void ControllerSnapsToTheFirstShotThenSwooshesSmoothlyToTheNext()
    {
        GameObject rig = Load("Camera/Rig");
        CameraController controller = rig.GetComponentInChildren<CameraController>();
        Camera camera = controller.GetComponent<Camera>();

        // The first SetCamera snaps straight to ShotA with no transition, so no swoosh sound is
        // posted.
        controller.SetCamera(Shot(rig, "ShotA"));
        Near(new Vector3(0, 2, 0), controller.transform.position);
        Assert.Equal(60, camera.fieldOfView);
        Assert.DoesNotContain(Recorder.Calls, call => call.StartsWith("EventManager.PostEvent"));

        // 3 units away at speed 1 takes the longest transition, 1.5 s, smoothed at both ends.
        controller.SetCamera(Shot(rig, "ShotB"));
        Assert.Contains("EventManager.PostEvent(Camera/Swoosh, PlaySound)", Recorder.Calls);
        // Five frames of 0.15 s give 0.75 s, half of the 1.5 s transition; the smoothed curve is
        // at its midpoint, so x is 1.5 and fov is 50, halfway from 60 to 40.
        Frames(5, 0.15f);
        Near(new Vector3(1.5f, 2, 0), controller.transform.position);
        Assert.Equal(50, camera.fieldOfView, 3);
        Assert.False(controller.Finished);

        // Eleven frames give 1.65 s, past 1.5 s, so the camera has reached ShotB and the
        // controller keeps only its provider.
        Frames(6, 0.15f);
        Near(new Vector3(3, 2, 0), controller.transform.position);
        Assert.Equal(40, camera.fieldOfView, 3);
        Assert.Equal(90, controller.transform.rotation.eulerAngles.y, 3);
        Assert.True(controller.Finished);
        Assert.Single(controller.m_providers);
    }

    [Fact]
    public void TransitionCurvesShapeEachChannelAndAnInterruptionGoesOnFromWhereTheCameraIs()
    {
        GameObject rig = Load("Camera/Rig");
        CameraController controller = rig.GetComponentInChildren<CameraController>();
        Camera camera = controller.GetComponent<Camera>();
        controller.SetCamera(Shot(rig, "ShotA"));

        // Position follows its own curve, there by half time; the fov has no curve and falls back to the linear method.
        AnimationCurve early = new AnimationCurve();
        early.keys = new[] { new Keyframe { time = 0, value = 0 }, new Keyframe { time = 0.5f, value = 1 } };
        controller.SetCamera(Shot(rig, "ShotB"), new CameraController.Transition
        {
            Time = 2, Method = CameraController.TransitionMethod.Linear, PositionCurve = early
        });
        // The asserted values match a quarter of the 2 s transition: the position curve reads 0.5
        // there, giving x = 1.5, and the linear fov gives 60 + 0.25 × (40 − 60) = 55.
        Frames(5);
        Near(new Vector3(1.5f, 2, 0), controller.transform.position);
        Assert.Equal(55, camera.fieldOfView, 3);

        // Interrupts with ShotC; the zero-length frame shows that the new transition starts from
        // where the camera is, with no jump.
        controller.SetCamera(Shot(rig, "ShotC"), 1, CameraController.TransitionMethod.Linear);
        Frames(1, 0);
        Near(new Vector3(1.5f, 2, 0), controller.transform.position);
        Assert.Equal(55, camera.fieldOfView, 3);
        // Halfway from (1.5, 2, 0) to ShotC's (3, 2, 4) is (2.25, 2, 2), while ShotA, ShotB and
        // ShotC are all still held.
        Frames(5);
        Near(new Vector3(2.25f, 2, 2), controller.transform.position);
        Assert.Equal(3, controller.m_providers.Count);

        // Once the transition ends, only ShotC's provider remains and its fov of 50 is applied.
        Frames(6);
        Near(new Vector3(3, 2, 4), controller.transform.position);
        Assert.Equal(50, camera.fieldOfView, 3);
        Assert.Single(controller.m_providers);
    }

    [Fact]
    public void TargetFramesOrbitTheirTargetFromTheDepthTheCameraLooksAt()
    {
        GameObject rig = Load("Camera/Rig");
        CameraController controller = rig.GetComponentInChildren<CameraController>();
        controller.SetCamera(Shot(rig, "ShotA"));
        CameraFrame lookout = Shot(rig, "Lookout");
        lookout.Target = new Vector3(0, 2, 10);
        lookout.Radius = 4;
        lookout.Rotation = Quaternion.Euler(0, 90, 0);
        lookout.Fov = 60;

        // The camera at (0, 2, 0) looks 10 units ahead at the target's depth: half way the radius is 7, turned by 45 degrees.
        controller.SetCamera(lookout, 1, CameraController.TransitionMethod.Linear);
        Frames(5);
        Near(new Vector3(-7 * (float)Math.Sqrt(0.5), 2, 10 - 7 * (float)Math.Sqrt(0.5)), controller.transform.position);
        Assert.Equal(45, controller.transform.rotation.eulerAngles.y, 2);

        Frames(5);
        // At the end the camera sits Radius 4 behind the target along the 90° rotation, at x = −4,
        // looking along +x at the target.
        Near(new Vector3(-4, 2, 10), controller.transform.position);
        Near(new Vector3(1, 0, 0), controller.transform.forward);
    }

    [Fact]
    public void ProvidersFollowTheirParentBlendByRatioAndScreenShapeAndEaseTowardTheirSource()
    {
        GameObject scene = Load("Camera/Providers");
        // Loading the Providers prefab records a stop of the Near provider's animation.
        Assert.Contains("Animation.Stop(Near)", Recorder.Calls);
        CameraFrame near = Shot(scene, "Near");
        // Near follows its parent, so its frame carries the parent's placement, at (8, 0, 0)
        // turned 90° in yaw.
        Near(new Vector3(8, 0, 0), near.Position);
        Assert.Equal(90, near.Rotation.eulerAngles.y, 3);

        CameraFrameBlender blender = scene.transform.FindChild("Blend").GetComponent<CameraFrameBlender>();
        Near(new Vector3(6, 0, 0), blender.GetFrame().Position);
        Assert.Equal(50, blender.GetFrame().Fov, 3);
        // Raising the blend ratio from its default moves the blended fov from 50 to 80.
        blender.BlendRatio = 3;
        Assert.Equal(80, blender.GetFrame().Fov, 3);

        // 16:9 is the wide provider's, 4:3 the narrow one's, and 3:2 lies 3/8 of the way between them.
        Assert.Equal(80, Shot(scene, "Aspect").Fov, 3);
        // 1024×768 is 4:3, the narrow provider's ratio, so its fov of 40 is used.
        Screen.width = 1024;
        Screen.height = 768;
        Assert.Equal(40, Shot(scene, "Aspect").Fov, 3);
        // Equal wide and narrow ratios: a screen of that very ratio takes the wide provider's frame.
        Assert.Equal(80, Shot(scene, "Even").Fov, 3);
        // At 1152×768 the ratio is 1.5; (1.5 − 1.333) / (1.778 − 1.333) = 3/8, so the fov is 40 +
        // 3/8 × (80 − 40) = 55.
        Screen.width = 1152;
        Assert.Equal(55, Shot(scene, "Aspect").Fov, 3);

        // Elasticity 2 closes half of the gap per second.
        scene.transform.FindChild("Far").GetComponent<AnimationFrameProvider>().CameraFOV = 60;
        Frames(1);
        // With a 0.1 s frame the gap of 20 closes by 20 × 0.5 × 0.1 = 1, giving 79; the next gap
        // of 19 closes by 0.95, giving 78.05.
        Assert.Equal(79, Shot(scene, "Ease").Fov, 3);
        Frames(1);
        Assert.Equal(78.05f, Shot(scene, "Ease").Fov, 3);
    }

    [Fact]
    public void FadeToShowsTheFadePlaneAndRaisesItsAlphaOverTime()
    {
        GameObject fadeCamera = Load("Camera/Fade");
        CameraFade fade = fadeCamera.GetComponent<CameraFade>();
        GameObject plane = fadeCamera.transform.GetChild(0).gameObject;
        Material material = plane.GetComponent<MeshRenderer>().sharedMaterial;
        // Each fade gets its own copy of the material, so the test reads that instance directly.
        Assert.Equal("Fade(Clone)", material.name);
        Near(new Vector3(1.4f, 0.8f, 0), plane.GetComponent<MeshFilter>().sharedMesh.vertices[3]);
        Near(new Vector3(0, 0, 1), plane.transform.localPosition);
        // The plane starts hidden and is shown only while a fade needs it.
        Assert.False(plane.activeSelf);

        int finished = 0;
        fade.FadeFinished = () => finished++;
        fade.FadeTo(1, Color.red, 1);
        Frames(5);
        // Five frames reach half of the 1 s fade, so alpha is 0.5 and the colour is red.
        Assert.Equal(0.5f, material.color.a, 3);
        Assert.Equal(1, material.color.r);
        Assert.True(plane.activeSelf);
        Frames(6);
        Assert.Equal(1, material.color.a);
        // Once alpha reaches its target, FadeFinished has run exactly once.
        Assert.Equal(1, finished);

        fade.FadeTo(0, Color.red, 0.45f);
        // Six frames pass the 0.45 s fade to 0, after which the plane is hidden again and the
        // callback runs a second time.
        Frames(6);
        Assert.Equal(0, material.color.a);
        Assert.False(plane.activeSelf);
        Assert.Equal(2, finished);
    }

    [Fact]
    public void AFadeWhoseStepsLandOnItsTimeFinishesOnce()
    {
        CameraFade fade = Load("Camera/Fade").GetComponent<CameraFade>();
        int finished = 0;
        fade.FadeFinished = () => finished++;
        fade.FadeTo(1, Color.black, 0.25f);
        // Two 0.125 s steps land exactly on the 0.25 s fade time; the two extra frames must not
        // raise FadeFinished again.
        Frames(4, 0.125f);
        Assert.Equal(1, finished);
    }

    [Fact]
    public void InterpValueTintsInColourBelowItsBoundaryAndOutColourAboveAndStopsAFade()
    {
        GameObject fadeCamera = Load("Camera/Fade");
        CameraFade fade = fadeCamera.GetComponent<CameraFade>();
        Material material = fadeCamera.transform.GetChild(0).GetComponent<MeshRenderer>().sharedMaterial;
        fade.FadeTo(1, Color.red, 1);
        Frames(2);

        // Setting InterpValue takes over from the running fade: three more frames leave the colour
        // at black with alpha 0.5 instead of the red the fade was heading to.
        fade.InterpValue = 0.1f;
        Frames(3);
        Assert.True(new Color(0, 0, 0, 0.5f) == material.color);
        fade.InterpValue = 0.5f;
        // At 0.5 alpha is 0, and above that the out colour, red, is shown.
        Assert.Equal(0, material.color.a);
        fade.InterpValue = 0.9f;
        Assert.Equal(1, material.color.r);
        Assert.Equal(0.5f, material.color.a, 3);
    }
}
