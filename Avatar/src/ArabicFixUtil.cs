/*
 * Passes a string through ArabicFixer.Fix with both optional flags false and returns the
 * display-ready result.
 */
using ArabicSupport;
using Avatar;
using UnityEngine;
using UnityEngine.Networking;

public class ArabicFixUtil : Singleton<ArabicFixUtil>
{
    public string GetArabicLag(string str)
    {
        return ArabicSupport.ArabicFixer.Fix(str, false, false);
    }
}
