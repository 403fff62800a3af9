/*
 * Tests for loading scenes from zipped bundles. SceneBundleProxy loads a scene and adopts its
 * root, and SceneManager queues scene requests and reports their failures. HSMSceneRefCountClone
 * gives each owner its own copy, and HSM states share one loaded scene. Each test zips the forest
 * content under its own file name and runs frames so the loads can finish.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class SceneLoadingTests : BundleTest
{
    [Fact]
    public void SceneBundleProxyLoadsTheLevelAndAdoptsItsIndexedObjects()
    {
        Zip("forest", "forest.zip");
        SceneBundleProxy proxy = ((GameObject)Object.Instantiate(Resources.Load("Bundles/ForestProxy"))).GetComponent<SceneBundleProxy>();
        GameObject root = null;
        // The callback receives the scene root once the load completes; root stays null until
        // then.
        proxy.Instantiate((sceneRoot, parameters) => root = sceneRoot);
        Frames(10);

        Assert.Equal("Forest Root", root.name);
        // The root is moved under the proxy with only its indexed children, Tree and Rock in that
        // order, and Clutter is not kept in the scene.
        Assert.Same(proxy.transform, root.transform.parent);
        Assert.Equal(2, root.transform.childCount);
        Assert.Equal("Tree", root.transform.GetChild(0).name);
        Assert.Equal("Rock", root.transform.GetChild(1).name);
        Assert.Null(GameObject.Find("Clutter"));
        Assert.True(proxy.BundleDownloaded);
    }

    [Fact]
    public void AMissingSceneOrBundleIsReportedOnceThroughOnErrorAndTheQueueGoesOn()
    {
        List<string> errors = new List<string>();
        List<SceneManager.SceneLoadRequest> loaded = new List<SceneManager.SceneLoadRequest>();
        // The path names no existing file, so this load fails when it tries to open it.
        SceneManager.SceneLoadRequest request = new SceneManager.SceneLoadRequest
        {
            Description = new SceneDescription { Path = "nowhere.zip", SceneName = "Nowhere" },
            OnError = (r, error) => errors.Add(error),
            OnLoaded = loaded.Add,
        };
        // A scene neither in the build nor in a bundle, queued behind the first.
        SceneManager.SceneLoadRequest unbundled = new SceneManager.SceneLoadRequest
        {
            Description = new SceneDescription { SceneName = "Atlantis" },
            OnError = (r, error) => errors.Add(error),
            OnLoaded = loaded.Add,
        };
        SceneManager.Instance.RequestScene(request);
        SceneManager.Instance.RequestScene(unbundled);
        // Fifteen frames let both queued requests run.
        Frames(15);

        Assert.Equal(2, errors.Count);
        // Each failure reaches OnError once, in request order: the file error first and the level
        // error second.
        Assert.StartsWith("Couldn't open file", errors[0]);
        Assert.StartsWith("Cannot load requested level.'Atlantis'", errors[1]);
        // OnLoaded still runs for both requests in order, and the failed request has no SceneRoot.
        Assert.Equal(new[] { request, unbundled }, loaded);
        Assert.Null(request.SceneRoot);
    }

    [Fact]
    public void AClonedSceneGivesAnOwnerArrivingAfterItsLoadAnActiveCopyToo()
    {
        // A cloning state adds the count to its scene proxy and loads through it.
        Zip("forest", "cloned-forest.zip");
        SceneBundleProxy proxy = ((GameObject)Object.Instantiate(Resources.Load("Bundles/ForestProxy"))).GetComponent<SceneBundleProxy>();
        // Points the proxy at this test's own zip so it loads from that file.
        proxy.SceneData.Path = "cloned-forest.zip";
        HSMSceneRefCountClone scene = proxy.gameObject.AddComponent<HSMSceneRefCountClone>();
        List<GameObject> copies = new List<GameObject>();
        // The first load completes over the ten frames, and the second Load arrives after it.
        scene.Load(ScriptableObject.CreateInstance<HSMState>(), (copy, parameters) => copies.Add(copy));
        Frames(10);
        // No frames run after the second Load, so its copy is delivered at once.
        scene.Load(ScriptableObject.CreateInstance<HSMState>(), (copy, parameters) => copies.Add(copy));

        Assert.Equal(2, copies.Count);
        Assert.NotSame(copies[0], copies[1]);
        // Both copies are active, so the later owner gets a distinct, usable object.
        Assert.True(copies[0].activeSelf);
        Assert.True(copies[1].activeSelf);
    }

    [Fact]
    public void StatesSharingASceneLoadItOnceAndTheLastUnloadDestroysIt()
    {
        // The machine's root and its child share the scene Forest through the proxy SharedForest.
        Zip("forest", "shared-forest.zip");
        HSMStateMachine machine = ((GameObject)Object.Instantiate(Resources.Load("Bundles/ForestMachine"))).GetComponent<HSMStateMachine>();
        // The frames let the machine enter its root and child states and load the shared scene.
        Frames(10);

        IHSMState child = machine.Root.ActiveStates[0];
        GameObject root = machine.Root.InstantiatedLogicRoot();
        Assert.Equal("Forest Root", root.name);
        Assert.Same(root, child.InstantiatedLogicRoot());
        Assert.Equal(InnerState.Active, child.InnerState);
        // Only one proxy exists, so both states use a single load.
        Assert.Single(machine.GetComponentsInChildren<SceneBundleProxy>());

        child.RequestExit(0);
        Frames(1);
        Assert.Equal(InnerState.Inactive, child.InnerState);
        // Unity's overloaded == treats a destroyed object as null, so these checks see a
        // destruction that Assert.Null would not.
        Assert.True(root != null);
        machine.StopMachine();
        Frames(1);
        // Stopping the machine releases the scene's last user, and the root is destroyed.
        Assert.True(root == null);
    }
}
