/*
 * Lip sync recognizer languages: Japanese is 0 and Chinese is 1.
 */
namespace LipSync
{
    public enum ERecognizerLanguage   { Japanese, Chinese }
}
