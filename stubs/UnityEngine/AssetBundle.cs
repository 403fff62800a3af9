// Stand-in for UnityEngine.AssetBundle and its requests: a zip file whose entries are assets in the formats Resources reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        private static readonly List<AssetBundle> s_loaded = new List<AssetBundle>();

        // Entry paths with their extension, and their bytes, in the zip's order.
        private readonly List<KeyValuePair<string, byte[]>> m_entries = new List<KeyValuePair<string, byte[]>>();
        private readonly Dictionary<string, Object> m_assets = new Dictionary<string, Object>();

        static AssetBundle()
        {
            Player.Resetting += s_loaded.Clear;
        }

        private AssetBundle()
        {
        }

        public static AssetBundleCreateRequest CreateFromMemory(byte[] binary)
        {
            return new AssetBundleCreateRequest(binary);
        }

        // Opens a zip held in memory; null, with an error logged, when the bytes are not one.
        internal static AssetBundle Open(byte[] bytes)
        {
            AssetBundle bundle = new AssetBundle();
            try
            {
                using (ZipArchive zip = new ZipArchive(new MemoryStream(bytes), ZipArchiveMode.Read))
                {
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        if (entry.Name.Length == 0)
                        {
                            continue;
                        }
                        using (Stream stream = entry.Open())
                        {
                            MemoryStream copy = new MemoryStream();
                            stream.CopyTo(copy);
                            bundle.m_entries.Add(new KeyValuePair<string, byte[]>(entry.FullName, copy.ToArray()));
                        }
                    }
                }
            }
            catch (InvalidDataException)
            {
                Debug.LogError("The data is not an asset bundle (a zip file)");
                return null;
            }
            s_loaded.Add(bundle);
            return bundle;
        }

        // The prefab entry levelName.prefab of a loaded bundle, or null.
        internal static GameObject FindLevel(string levelName)
        {
            foreach (AssetBundle bundle in s_loaded)
            {
                foreach (KeyValuePair<string, byte[]> entry in bundle.m_entries)
                {
                    if (Matches(entry.Key, levelName) && string.Equals(Path.GetExtension(entry.Key), ".prefab", StringComparison.OrdinalIgnoreCase))
                    {
                        return bundle.Load(entry) as GameObject;
                    }
                }
            }
            return null;
        }

        public Object mainAsset
        {
            get { return LoadAsset("main", typeof(Object)); }
        }

        public bool Contains(string name)
        {
            foreach (KeyValuePair<string, byte[]> entry in m_entries)
            {
                if (Matches(entry.Key, name))
                {
                    return true;
                }
            }
            return false;
        }

        // The first entry of that name holding an asset of the type.
        public Object LoadAsset(string name, Type type)
        {
            foreach (KeyValuePair<string, byte[]> entry in m_entries)
            {
                if (Matches(entry.Key, name))
                {
                    Object asset = Load(entry);
                    if (type.IsInstanceOfType(asset))
                    {
                        return asset;
                    }
                }
            }
            return null;
        }

        public Object[] LoadAllAssets(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (KeyValuePair<string, byte[]> entry in m_entries)
            {
                Object asset = Load(entry);
                if (type.IsInstanceOfType(asset))
                {
                    found.Add(asset);
                }
            }
            return found.ToArray();
        }

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            return new AssetBundleRequest(this, name, type);
        }

        // Empties the bundle; true also destroys the assets loaded from it (not the instances made of them).
        public void Unload(bool unloadAllLoadedObjects)
        {
            s_loaded.Remove(this);
            m_entries.Clear();
            if (unloadAllLoadedObjects)
            {
                foreach (Object asset in m_assets.Values)
                {
                    DestroyImmediate(asset);
                }
            }
            m_assets.Clear();
        }

        // An entry is named by its path without extension, in any case.
        private static bool Matches(string entry, string name)
        {
            // Only the whole entry path minus its extension matches, so Foo doesn't find
            // Folder/Foo.asset, while Unity also accepts an asset's short name.
            return string.Equals(Path.ChangeExtension(entry, null), name, StringComparison.OrdinalIgnoreCase);
        }

        private Object Load(KeyValuePair<string, byte[]> entry)
        {
            Object asset;
            if (m_assets.TryGetValue(entry.Key, out asset))
            {
                return asset;
            }
            string name = Path.GetFileNameWithoutExtension(entry.Key);
            string extension = Path.GetExtension(entry.Key).ToLowerInvariant();
            if (extension == ".prefab" || extension == ".asset")
            {
                string json = new UTF8Encoding(false).GetString(entry.Value).TrimStart('\uFEFF');
                return AssetReader.Read(json, name, LoadAsset, loaded => m_assets[entry.Key] = loaded);
            }
            // Any entry other than .prefab or .asset becomes a TextAsset of its raw bytes here,
            // whereas a Unity bundle keeps each asset's own type, such as a texture.
            asset = new TextAsset(entry.Value);
            asset.name = name;
            m_assets[entry.Key] = asset;
            return asset;
        }
    }

    public sealed class AssetBundleRequest : AsyncOperation
    {
        private readonly AssetBundle m_bundle;
        private readonly string m_name;
        private readonly Type m_type;
        private Object m_asset;

        internal AssetBundleRequest(AssetBundle bundle, string name, Type type)
        {
            m_bundle = bundle;
            m_name = name;
            m_type = type;
        }

        public Object asset
        {
            // Null until Complete runs, while in Unity reading asset before the request is done
            // stalls until the load finishes.
            get { return m_asset; }
        }

        internal override void Complete()
        {
            m_asset = m_bundle.LoadAsset(m_name, m_type);
        }
    }

    public sealed class AssetBundleCreateRequest : AsyncOperation
    {
        private byte[] m_bytes;
        private AssetBundle m_assetBundle;

        internal AssetBundleCreateRequest(byte[] bytes)
        {
            m_bytes = bytes;
        }

        public AssetBundle assetBundle
        {
            // Likewise null until Complete has opened the bytes, where Unity would stall to finish
            // the load.
            get { return m_assetBundle; }
        }

        internal override void Complete()
        {
            m_assetBundle = AssetBundle.Open(m_bytes);
            m_bytes = null;
        }
    }
}
