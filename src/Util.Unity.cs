/*
 * Declares MatInfo, a struct that pairs an OriginalMats material array with a ReplaceMats material
 * array.
 */
using System.Security.Cryptography;

using UnityEngine;
using UnityEngine.UI;

public struct MatInfo
{
    public Material[] OriginalMats;
    public Material[] ReplaceMats;

}
