// Stand-in for UnityEngine.WWW: reads file:// URLs, done on the next frame; any other scheme fails (no network here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public sealed class WWW : IDisposable
    {
        private const string c_fileScheme = "file://";
        private static readonly List<WWW> s_pending = new List<WWW>();

        private readonly string m_url;
        private readonly int m_frame;
        private bool m_isDone;
        private byte[] m_bytes;
        private string m_error;
        private AssetBundle m_assetBundle;

        static WWW()
        {
            Player.FrameStarted += FinishPending;
            Player.Resetting += s_pending.Clear;
        }

        public WWW(string url)
        {
            m_url = url;
            m_frame = Player.s_frame;
            s_pending.Add(this);
        }

        // Caching.enabled is false, so nothing is cached: this reads the URL as new WWW(url) does.
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            return new WWW(url);
        }

        public bool isDone
        {
            get { return m_isDone; }
        }

        public float progress
        {
            get { return m_isDone ? 1f : 0f; }
        }

        public string error
        {
            get { return m_error; }
        }

        public string text
        {
            get { return m_bytes == null ? string.Empty : new UTF8Encoding(false).GetString(m_bytes).TrimStart('\uFEFF'); }
        }

        // The bytes opened as a bundle on first use; null when they are not one.
        public AssetBundle assetBundle
        {
            get
            {
                if ((object)m_assetBundle == null && m_bytes != null)
                {
                    m_assetBundle = AssetBundle.Open(m_bytes);
                }
                return m_assetBundle;
            }
        }

        // Stops a read still waiting and drops the bytes; a bundle already opened stays loaded.
        public void Dispose()
        {
            s_pending.Remove(this);
            m_bytes = null;
        }

        private static void FinishPending()
        {
            foreach (WWW www in s_pending.ToArray())
            {
                if (www.m_frame < Player.s_frame)
                {
                    s_pending.Remove(www);
                    www.Read();
                }
            }
        }

        private void Read()
        {
            if (!m_url.StartsWith(c_fileScheme, StringComparison.OrdinalIgnoreCase))
            {
                m_error = "Cannot connect to destination host (no network here): " + m_url;
            }
            else
            {
                string path = Uri.UnescapeDataString(m_url.Substring(c_fileScheme.Length));
                if (File.Exists(path))
                {
                    m_bytes = File.ReadAllBytes(path);
                }
                else
                {
                    m_error = "Couldn't open file " + path;
                }
            }
            m_isDone = true;
        }
    }
}
