/*
 * Supplies system details as a string-to-string dictionary, and names the two form factors, tablet
 * and phone.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Cloud
{
    internal interface ISystemInfoProvider
    {
        Dictionary<string, string> Provide();
    }

    internal enum FormFactor
    {
        Tablet, 
        Phone
    }
}
