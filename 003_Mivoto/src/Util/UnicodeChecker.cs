namespace Mivoto.Util
{
    public static class UnicodeChecker
    {
        /// <summary>
        /// True when the text holds a character that takes 4 bytes in UTF-8 (beyond U+FFFF, a
        /// surrogate pair in the string), such as most emoji.
        /// </summary>
        public static bool Has4BytesCode(string text)
        {
            foreach (var c in text ?? "")
                if (char.IsSurrogate(c))
                    return true;
            return false;
        }
    }
}
