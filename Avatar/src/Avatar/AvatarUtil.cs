/*
 * Helpers that split underscore-separated part names into a type prefix and a part prefix, and
 * turn six-digit hex color strings into opaque Unity colors.
 */
using System.Globalization;
using UnityEngine;

namespace Avatar
{
public static class AvatarUtil
{
    public static string[] GetMeshNameInfo(string partName)
    {
        var nameInfo = new string[2];
        // Each step drops the last underscore segment, so "hair_long_01" gives part "hair_long" at
        // index 1 and then type "hair" at index 0; a name with fewer than two underscores makes
        // Substring throw.
        var part = partName.Substring(0, partName.LastIndexOf("_"));
        nameInfo[1] = part;
        var resType = part.Substring(0, part.LastIndexOf("_"));
        nameInfo[0] = resType;
        return nameInfo;
    }
    
    /// <summary>
    /// hex ==> 颜色色号 如 F8CFC7
    /// </summary>
    /// <param name="hex"></param>
    /// <returns></returns>
    public static Color HexToColor(string hex)
    {
        // Expects exactly six hex digits with no leading '#'; alpha is always 255.
        byte br = byte.Parse(hex.Substring(0,2), NumberStyles.HexNumber);
        byte bg = byte.Parse(hex.Substring(2,2), NumberStyles.HexNumber);
        byte bb = byte.Parse(hex.Substring(4,2), NumberStyles.HexNumber);
        return new Color32(br, bg, bb, 255);
    }
}
}
