/*
 * Byte-array storage keyed by string: put, read back and delete items.
 */
using UnityEngine;

namespace UnityEngine.Advertisements
{
    internal interface IFileStore
    {
        void PutItem(string key, byte[] value);
        byte[] GetItem(string key);
        void DeleteItem(string key);
    }
}
