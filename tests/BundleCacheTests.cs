/*
 * Checks BundleCache against real zip files. BundleTest's constructor points the data path at a
 * fresh folder under persistentDataPath and copies only the bundle manifest into it. Each test
 * then zips just the bundles it needs with Zip, requests references by path and advances frames.
 * It then checks each reference's Bundle, Error, ErrorCode and readiness, along with the log lines
 * the cache writes. The tests cover shared counted references, deferred unloading, retried
 * downloads, manifest size and version, encrypted bundles and the limit of five downloads at once.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Xunit;

// Bundle tests read a fresh StreamingAssets folder holding the manifest and the bundles zipped at test time.
public abstract class BundleTest : PlayerTest
{
    /// <summary>
    /// Set before Application.dataPath is redirected, so it still points at the project's real
    /// BundleSources folder.
    /// </summary>
    private readonly string m_sources;

    protected BundleTest()
    {
        // The real Assets path is read first because the next line overwrites dataPath, and the
        // Resources link and manifest copy still need the original folder.
        string assets = Application.dataPath;
        m_sources = Path.Combine(assets, "BundleSources");
        Application.dataPath = Path.Combine(Application.persistentDataPath, "Assets");
        Directory.CreateDirectory(Application.streamingAssetsPath);
        // The project's Resources folder is linked into the new data path rather than copied, so
        // the prefabs loaded by the tests stay reachable from there.
        Directory.CreateSymbolicLink(Path.Combine(Application.dataPath, "Resources"), Path.Combine(assets, "Resources"));
        // Only the manifest is copied, so each test sees only the bundles it zips itself.
        File.Copy(Path.Combine(assets, "StreamingAssets", "BundlesManifest.xml"), Path.Combine(Application.streamingAssetsPath, "BundlesManifest.xml"));
    }

    // Zips BundleSources/<source> into StreamingAssets/<path> and gives the zip's file.
    protected string Zip(string source, string path)
    {
        // The path may name subfolders, such as "Maps/Island.zip", so the directory is created
        // before the zip is written.
        string zip = Path.Combine(Application.streamingAssetsPath, path);
        Directory.CreateDirectory(Path.GetDirectoryName(zip));
        ZipFile.CreateFromDirectory(Path.Combine(m_sources, source), zip);
        return zip;
    }
}

public class BundleCacheTests : BundleTest
{
    [Fact]
    public void RequestsShareOneCountedBundleThatTheLastReleaseUnloadsOnALaterFrame()
    {
        Zip("items", "shared.zip");
        IBundleReference first = BundleCache.RequestBundle("shared.zip");
        IBundleReference second = BundleCache.RequestBundle("shared.zip");
        IBundleReference left = BundleCache.RequestBundle("shared.zip");
        IBundleReference disposed = BundleCache.RequestBundle("shared.zip");
        // A release made before the download finishes returns false here; at the later release of
        // first, after loading, it returns true even though second still holds the bundle.
        Assert.False(BundleCache.ReleaseBundle(left));
        ((IDisposable)disposed).Dispose();
        Frames(6);
        // Four requests for one path produce a single download log line, so they share one
        // download.
        Assert.Single(Log.FindAll(l => l.StartsWith("Start bundle download")));
        Assert.Same(first.Bundle, second.Bundle);
        Assert.Null(left.Bundle);
        Assert.Null(disposed.Bundle);
        // Loaded now so a later check can show that unloading the bundle destroys its assets.
        UnityEngine.Object notes = first.Bundle.LoadAsset("notes", typeof(TextAsset));

        Assert.True(BundleCache.ReleaseBundle(first));
        ((IDisposable)first).Dispose();
        // second still holds the bundle, so this request is a cache hit on the very same bundle.
        IBundleReference hit = BundleCache.RequestBundle("shared.zip");
        Assert.Same(second.Bundle, hit.Bundle);
        BundleCache.ReleaseBundle(second);
        BundleCache.ReleaseBundle(hit);
        // After the last release the asset is still alive on the same frame, and Unity's
        // overloaded == reports it destroyed only after one more frame, so the unload happens
        // later.
        Assert.True(notes != null);
        Frames(1);
        Assert.True(notes == null);

        // With the count back at zero the cache starts a fresh download, so the new reference
        // isn't ready at once.
        IBundleReference again = BundleCache.RequestBundle("shared.zip");
        Assert.False(again.IsReady);
        Frames(6);
        Assert.Equal("sharp", ((TextAsset)again.Bundle.LoadAsset("notes", typeof(TextAsset))).text);
    }

    [Fact]
    public void FailedDownloadsAreRetriedTwiceThenReportedToTheWaitingReferences()
    {
        // broken.zip exists but isn't a zip, while missing.zip doesn't exist at all, giving one
        // failure of each kind.
        File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "broken.zip"), "not a zip");
        IBundleReference missing = BundleCache.RequestBundle("missing.zip");
        IBundleReference broken = BundleCache.RequestBundle("broken.zip");
        Frames(12);

        // Two bundles that each retry twice give 4 retry lines.
        Assert.Equal(4, Log.FindAll(l => l.StartsWith("Downloading bundle failed") && l.Contains("Retrying")).Count);
        // For missing.zip the first attempt plus two retries gives 3 start lines.
        Assert.Equal(3, Log.FindAll(l => l.StartsWith("Start bundle download (cached)") && l.Contains("missing.zip")).Count);
        Assert.StartsWith("Couldn't open file", missing.Error);
        Assert.Equal(BundleCache.ErrorCode.DownloadError, missing.ErrorCode);
        Assert.Equal("Bundle Download failed, Posibly HTTP 404", broken.Error);
        Assert.Equal(BundleCache.ErrorCode.DownloadError, broken.ErrorCode);
        // The broken bundle's downloader has reached Done, yet the reference is not ready and
        // carries the error instead.
        Assert.Equal(BundleCache.DownloaderStates.Done, broken.DownloadState);
        Assert.False(broken.IsReady);
    }

    [Fact]
    public void ManifestGivesTheSizeAndVersionOfAPathInAnyCase()
    {
        Zip("items", "Maps/Island.zip");
        IBundleReference island = BundleCache.RequestBundle("Maps/Island.zip");
        Frames(6);

        Assert.True(island.IsReady);
        // 1200 and the trailing 3 of the log line come from the manifest entry for this path, not
        // from the zip file itself.
        Assert.Equal(1200, island.Size);
        Assert.Contains(Log, l => l.StartsWith("Start bundle download (cached):") && l.EndsWith("/StreamingAssets/Maps/Island.zip':3"));
    }

    [Fact]
    public void EncryptedBundleIsOpenedWithTheHelpersKeyAndFailsWithoutIt()
    {
        // Wraps plain bytes as an encrypted bundle: DES with the fixed key and IV encrypts them
        // into main.bytes, next to a ByndleDescraptor.prefab whose Decryptor component records the
        // plain length as Size.
        void Encrypt(byte[] plain, string path)
        {
            byte[] encrypted;
            using (DES des = DES.Create())
            {
                encrypted = des.CreateEncryptor(new byte[] { 11, 22, 33, 44, 55, 66, 77, 88 }, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }).TransformFinalBlock(plain, 0, plain.Length);
            }
            using (ZipArchive zip = ZipFile.Open(Path.Combine(Application.streamingAssetsPath, path), ZipArchiveMode.Create))
            {
                string descriptor = "{\"name\": \"ByndleDescraptor\", \"components\": [{\"$type\": \"Decryptor\", \"Size\": " + plain.Length + "}]}";
                using (Stream entry = zip.CreateEntry("ByndleDescraptor.prefab").Open())
                {
                    entry.Write(Encoding.UTF8.GetBytes(descriptor));
                }
                using (Stream entry = zip.CreateEntry("main.bytes").Open())
                {
                    entry.Write(encrypted);
                }
            }
        }
        // secret.zip wraps a real bundle zip, while garbled.zip wraps bytes that decrypt but
        // aren't a bundle.
        Encrypt(File.ReadAllBytes(Zip("items", "plain.zip")), "secret.zip");
        Encrypt(Encoding.UTF8.GetBytes("not a bundle"), "garbled.zip");

        // No EncryptionHelper exists yet, so decryption fails with DecryptionError.
        IBundleReference locked = BundleCache.RequestBundle("secret.zip");
        Frames(12);
        Assert.Equal("Decryption failed - check for asserts!", locked.Error);
        Assert.Equal(BundleCache.ErrorCode.DecryptionError, locked.ErrorCode);

        UnityEngine.Object.Instantiate(Resources.Load("Bundles/EncryptionHelper"));
        // A new request after the failure starts over, now with the helper's key available, and
        // opens the bundle.
        IBundleReference opened = BundleCache.RequestBundle("secret.zip");
        Frames(6);
        Assert.Null(opened.Error);
        Assert.Equal("sharp", ((TextAsset)opened.Bundle.LoadAsset("notes", typeof(TextAsset))).text);

        // Bytes that decrypt but are no bundle fail the reference instead of leaving it waiting.
        IBundleReference garbled = BundleCache.RequestBundle("garbled.zip");
        Frames(6);
        Assert.Equal("Decryption failed - check for asserts!", garbled.Error);
        Assert.Equal(BundleCache.ErrorCode.DecryptionError, garbled.ErrorCode);
    }

    [Fact]
    public void AtMostFiveBundlesDownloadAtOnceAndTheRestWaitTheirTurn()
    {
        IBundleReference[] references = new IBundleReference[6];
        for (int i = 0; i < references.Length; i++)
        {
            // Six separate bundles are zipped and requested in the same frame.
            Zip("items", "turn" + i + ".zip");
            references[i] = BundleCache.RequestBundle("turn" + i + ".zip");
        }
        Frames(6);
        // After six frames five are ready and the sixth is still waiting its turn; four more
        // frames let it load.
        Assert.Equal(5, Array.FindAll(references, r => r.IsReady).Length);
        Assert.False(references[5].IsReady);
        Frames(4);
        Assert.True(references[5].IsReady);
    }
}
