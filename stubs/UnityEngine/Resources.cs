// Stand-in for UnityEngine.Resources and TextAsset: assets read from the folder Application.dataPath + "/Resources".
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] m_bytes;

        internal TextAsset(byte[] bytes)
        {
            m_bytes = bytes;
        }

        public string text
        {
            get { return new UTF8Encoding(false).GetString(m_bytes).TrimStart('\uFEFF'); }
        }

        public byte[] bytes
        {
            get { return m_bytes; }
        }
    }

    public static class Resources
    {
        /// <summary>
        /// Only files with these extensions are found, whereas Unity's Resources also loads assets
        /// such as textures and audio clips, which this stub never returns.
        /// </summary>
        private static readonly string[] s_extensions = { ".prefab", ".asset", ".txt", ".xml", ".json", ".bytes" };
        private static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();
        private static readonly List<Object> s_held = new List<Object>();

        static Resources()
        {
            Player.Resetting += s_cache.Clear;
            Player.Resetting += s_held.Clear;
        }

        internal static void Hold(Object obj)
        {
            s_held.Add(obj);
        }

        // Every object of the type that the engine holds, in the scene or not: made or loaded, and not destroyed.
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            s_held.RemoveAll(o => o.m_destroyed);
            return s_held.FindAll(type.IsInstanceOfType).ToArray();
        }

        /// <summary>
        /// Only this one folder is searched, whereas Unity merges every folder named Resources
        /// anywhere in the project.
        /// </summary>
        private static string Root
        {
            get { return Path.Combine(Application.dataPath, "Resources"); }
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        // The path has no extension; the first file of that name holding an asset of the type is loaded.
        public static Object Load(string path, Type systemTypeInstance)
        {
            foreach (string extension in s_extensions)
            {
                string file = Path.Combine(Root, path + extension);
                if (File.Exists(file))
                {
                    Object asset = LoadFile(file);
                    if (systemTypeInstance.IsInstanceOfType(asset))
                    {
                        return asset;
                    }
                }
            }
            return null;
        }

        // Every asset of the type in the folder and its subfolders, or the one file the path names.
        public static T[] LoadAll<T>(string path) where T : Object
        {
            List<T> found = new List<T>();
            string folder = Path.Combine(Root, path);
            if (Directory.Exists(folder))
            {
                List<string> files = new List<string>(Directory.GetFiles(folder, "*", SearchOption.AllDirectories));
                files.Sort(StringComparer.Ordinal);
                foreach (string file in files)
                {
                    if (Array.IndexOf(s_extensions, Path.GetExtension(file)) >= 0)
                    {
                        T asset = LoadFile(file) as T;
                        if (asset != null)
                        {
                            found.Add(asset);
                        }
                    }
                }
            }
            else
            {
                T asset = Load(path, typeof(T)) as T;
                if (asset != null)
                {
                    found.Add(asset);
                }
            }
            return found.ToArray();
        }

        private static Object LoadFile(string file)
        {
            Object asset;
            if (s_cache.TryGetValue(file, out asset))
            {
                return asset;
            }
            string name = Path.GetFileNameWithoutExtension(file);
            string extension = Path.GetExtension(file);
            if (extension == ".prefab" || extension == ".asset")
            {
                return AssetReader.Read(File.ReadAllText(file), name, Load, loaded => s_cache[file] = loaded);
            }
            asset = new TextAsset(File.ReadAllBytes(file));
            asset.name = name;
            s_cache[file] = asset;
            return asset;
        }
    }
}
