/*
 * Keeps downloaded files as byte arrays in a dictionary keyed by URL, for as long as this instance
 * exists.
 */
namespace UnityEngine.Advertisements
{
    using System.Collections.Generic;

    /// <summary>
    /// Trivial in-memory store implementation.
    /// </summary>
    internal class MemoryStore : IFileStore
    {
        private readonly Dictionary<string, byte[]> m_Store = new Dictionary<string, byte[]>();

        public void PutItem(string key, byte[] value)
        {
            // Writing an existing key replaces its bytes.
            m_Store[key] = value;
        }

        public byte[] GetItem(string key)
        {
            // A missing key throws KeyNotFoundException, which CreativeDisplayer catches and
            // reports as a failed show.
            return m_Store[key];
        }

        public void DeleteItem(string key)
        {
            m_Store.Remove(key);
        }
    }
}
