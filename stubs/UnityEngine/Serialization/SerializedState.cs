// Stand-ins for the WP8 player build's serialization helpers: what the writer writes, the reader
// reads back in the same order; the remapper points old references at their copies.
using System.Collections.Generic;

namespace UnityEngine.Serialization
{
    public sealed class SerializedStateWriter
    {
        public static readonly SerializedStateWriter Instance = new SerializedStateWriter();
        internal readonly Queue<object> m_values = new Queue<object>();

        public void Align()
        {
        }

        public void WriteInt32(int value)
        {
            m_values.Enqueue(value);
        }

        public void WriteSingle(float value)
        {
            m_values.Enqueue(value);
        }

        public void WriteBoolean(bool value)
        {
            m_values.Enqueue(value);
        }

        public void WriteString(string value)
        {
            m_values.Enqueue(value);
        }

        public void WriteUnityEngineObject(Object value)
        {
            m_values.Enqueue(value);
        }
    }

    public sealed class SerializedStateReader
    {
        public static readonly SerializedStateReader Instance = new SerializedStateReader();

        private object Next()
        {
            return SerializedStateWriter.Instance.m_values.Dequeue();
        }

        public void Align()
        {
        }

        public int ReadInt32()
        {
            return (int)Next();
        }

        public float ReadSingle()
        {
            return (float)Next();
        }

        public bool ReadBoolean()
        {
            return (bool)Next();
        }

        public string ReadString()
        {
            return (string)Next();
        }

        public object ReadUnityEngineObject()
        {
            return Next();
        }
    }

    public sealed class PPtrRemapper
    {
        public static readonly PPtrRemapper Instance = new PPtrRemapper();
        private Dictionary<Object, Object> m_map = new Dictionary<Object, Object>();

        internal void SetMap(Dictionary<Object, Object> map)
        {
            m_map = map;
        }

        public object GetNewInstanceToReplaceOldInstance(object value)
        {
            Object mapped;
            return value is Object && m_map.TryGetValue((Object)value, out mapped) ? mapped : value;
        }
    }
}
