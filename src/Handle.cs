using System;
using System.Collections.Generic;

namespace ProjectB
{
    /// <summary>
    /// A typed name for an asset or string. The ID is worked out from the name (FNV-1a over its
    /// characters), so two handles made from the same string are equal.
    /// </summary>
    public struct Handle<T> : IEquatable<Handle<T>>
    {
        public Handle(string name)
        {
            m_id = Hash(name);
        }

        public Handle(int id)
        {
            m_id = (uint)id;
        }

        public uint ID { get { return m_id; } }

        private static uint Hash(string name)
        {
            uint hash = 2166136261;
            if (name != null)
            {
                foreach (char c in name)
                {
                    hash = (hash ^ c) * 16777619;
                }
            }
            return hash;
        }

        public bool Equals(Handle<T> other) { return m_id == other.m_id; }
        public override bool Equals(object obj) { return obj is Handle<T> && Equals((Handle<T>)obj); }
        public override int GetHashCode() { return (int)m_id; }

        public static readonly IEqualityComparer<Handle<T>> Comparer = EqualityComparer<Handle<T>>.Default;

        private uint m_id;
    }

    /// <summary>
    /// A handle made from a name and a type, so the same name can stand for assets of two types.
    /// </summary>
    public struct DoubleHandle<T> : IEquatable<DoubleHandle<T>>
    {
        public DoubleHandle(string name, string type)
        {
            m_name = new Handle<T>(name);
            m_type = new Handle<T>(type);
        }

        public bool Equals(DoubleHandle<T> other) { return m_name.Equals(other.m_name) && m_type.Equals(other.m_type); }
        public override bool Equals(object obj) { return obj is DoubleHandle<T> && Equals((DoubleHandle<T>)obj); }
        public override int GetHashCode() { return (int)(m_name.ID * 31 + m_type.ID); }

        private Handle<T> m_name;
        private Handle<T> m_type;
    }
}
