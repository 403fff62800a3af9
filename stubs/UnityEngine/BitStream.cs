// Stand-in for UnityEngine.BitStream: the values a network view sends, really serialized into memory.
using System.IO;

namespace UnityEngine
{
    public sealed class BitStream
    {
        private readonly MemoryStream m_bytes;
        private readonly BinaryWriter m_writer;
        private readonly BinaryReader m_reader;

        // Host API: a stream to write into, as the owner of a view is handed in OnSerializeNetworkView.
        public BitStream()
        {
            m_bytes = new MemoryStream();
            m_writer = new BinaryWriter(m_bytes);
        }

        // Host API: a stream that reads back what written holds, as a client receives it.
        public BitStream(BitStream written)
        {
            m_bytes = new MemoryStream(written.m_bytes.ToArray(), false);
            m_reader = new BinaryReader(m_bytes);
        }

        public bool isWriting
        {
            get { return m_writer != null; }
        }

        public bool isReading
        {
            get { return m_reader != null; }
        }

        // Writing appends the value; reading replaces it with the next one, or leaves it as it is when the stream has run out.
        public void Serialize(ref int value)
        {
            if (isWriting)
            {
                m_writer.Write(value);
            }
            else if (CanRead(sizeof(int)))
            {
                value = m_reader.ReadInt32();
            }
        }

        public void Serialize(ref float value)
        {
            if (isWriting)
            {
                m_writer.Write(value);
            }
            else if (CanRead(sizeof(float)))
            {
                value = m_reader.ReadSingle();
            }
        }

        public void Serialize(ref bool value)
        {
            if (isWriting)
            {
                m_writer.Write(value);
            }
            else if (CanRead(sizeof(bool)))
            {
                value = m_reader.ReadBoolean();
            }
        }

        private bool CanRead(int size)
        {
            return m_bytes.Length - m_bytes.Position >= size;
        }
    }
}
