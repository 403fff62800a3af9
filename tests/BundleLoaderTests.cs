/*
 * Builds the bundle loading components from prefabs under Resources/Bundles, steps a number of
 * frames, and checks what they report and what their bundles hand out. Tests that need an archive
 * call Zip first. The failure test calls none, so its load is expected to fail.
 */
using UnityEngine;
using Xunit;

public class BundleLoaderTests : BundleTest
{
    // The loader as it stands in a scene: named StaticDataLoader, woken with its bundle loaders.
    private static StaticDataLoader StartLoader()
    {
        // Instantiate names the copy with a (Clone) suffix, so the plain name is set back before
        // activation.
        GameObject loader = (GameObject)Object.Instantiate(Resources.Load("Bundles/StaticDataLoader"));
        loader.name = "StaticDataLoader";
        loader.SetActive(true);
        return StaticDataLoader.Instance;
    }

    [Fact]
    public void StaticDataLoaderLoadsTheBundlesOfItsContext()
    {
        Zip("items", "items.zip");
        StaticDataLoader loader = StartLoader();
        Assert.False(loader.Loaded);
        Frames(10);

        Assert.True(loader.Loaded);
        Assert.True(loader.AllCompleted);
        Assert.False(loader.ErrorHasOccurred);
        Assert.Equal(1f, loader.LoadingProgress);
        // The bundle is asked for as Items.zip although it was zipped as items.zip. cars.zip was
        // never made and gives null.
        IAssetBundle items = loader.GetBundle("Items.zip");
        Assert.Equal("Sword(Clone)", items.Instantiate("Sword").name);
        Assert.Equal("sharp", ((TextAsset)items.Load("notes")).text);
        Assert.Null(items.Instantiate("Shield"));
        Assert.Null(loader.GetBundle("cars.zip"));
    }

    [Fact]
    public void StaticDataLoaderCountsAFailedBundleAsCompletedWithAnError()
    {
        // The context is switched before loading is started by hand. After twelve frames the
        // failure must count as completed but not as loaded.
        StaticDataLoader loader = StartLoader();
        loader.LoadContext = StaticDataLoader.LoadingContext.LicensedCars;
        loader.InitiateLoading();
        Frames(12);

        Assert.False(loader.Loaded);
        Assert.True(loader.ErrorHasOccurred);
        Assert.True(loader.AllCompleted);
    }

    [Fact]
    public void AssetBundleProxyInstantiatesOnceReadyAndReleasesItsBundleWhenDestroyed()
    {
        Zip("items", "crates.zip");
        AssetBundleProxy proxy = ((GameObject)Object.Instantiate(Resources.Load("Bundles/CrateProxy"))).GetComponent<AssetBundleProxy>();
        GameObject made = null;
        object[] given = null;
        proxy.Instantiate((root, parameters) => { made = root; given = parameters; }, "red");
        Frames(8);

        Assert.Equal("Sword(Clone)", made.name);
        Assert.Equal(7, made.GetComponent<Decryptor>().Size);
        Assert.Equal(new object[] { "red" }, given);

        Object prefab = proxy.Bundle.Bundle.LoadAsset("Sword", typeof(GameObject));
        Object.Destroy(proxy.gameObject);
        Frames(2);
        // This uses Unity's overloaded ==, which treats a destroyed object as null. Assert.Null
        // would test only the reference.
        Assert.True(prefab == null);
    }

    [Fact]
    public void BundleLoaderReleasedAndLoadedAgainGivesTheBundlesAssets()
    {
        Zip("items", "again.zip");
        BundleLoader loader = new GameObject("Again").AddComponent<BundleLoader>();
        loader.BundleData = new BundleDescription { Path = "again.zip" };
        loader.Load();
        Frames(10);
        loader.ReleaseBundle();
        loader.Load();
        Frames(10);
        // ?. turns a missing or non-text asset into a null text, so the assertion fails instead of
        // throwing.
        Assert.Equal("sharp", (((IAssetBundle)loader).Load("notes") as TextAsset)?.text);
    }
}
