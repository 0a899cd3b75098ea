/*
 * Builds a TextureWrapper from a byte array through its single Create method.
 */
using UnityEngine;

namespace UnityEngine.Advertisements
{
    internal interface ITextureCreator
    {
        TextureWrapper Create(byte[] bytes);
    }
}
