using System;
using UnityEngine;

namespace Assets.Scripts.Engine
{
    /// <summary>
    /// A ScriptableObject named by its path under Resources and loaded when first read.
    /// </summary>
    [Serializable]
    public class ScriptableObjectResource
    {
        [SerializeField]
        private string m_resourcePath;

        private ScriptableObject m_asset;

        public bool IsEmpty
        {
            get { return string.IsNullOrEmpty(m_resourcePath); }
        }

        public ScriptableObject Asset
        {
            get
            {
                if (m_asset == null && !IsEmpty)
                {
                    m_asset = Resources.Load(m_resourcePath, typeof(ScriptableObject)) as ScriptableObject;
                }
                return m_asset;
            }
        }
    }
}
