namespace Ixtarex.Util
{
    public static class StringExtension
    {
        /// <summary>
        /// The first maxLength characters of value, or value itself when it is shorter or null.
        /// </summary>
        public static string Truncate(this string value, int maxLength)
        {
            if (value == null || value.Length <= maxLength)
            {
                return value;
            }
            return value.Substring(0, maxLength);
        }

        /// <summary>
        /// Replaces every occurrence of any of the given characters with the replacement.
        /// </summary>
        public static string Replace(this string value, char[] characters, char replacement)
        {
            if (value == null || characters == null)
            {
                return value;
            }
            var chars = value.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (System.Array.IndexOf(characters, chars[i]) >= 0)
                {
                    chars[i] = replacement;
                }
            }
            return new string(chars);
        }
    }
}
