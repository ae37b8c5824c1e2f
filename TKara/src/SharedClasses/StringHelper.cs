using System;

namespace SharedClasses
{
    /// <summary>
    /// Base64 that can travel in URLs and form fields: '+' becomes '-' and '/' becomes '_'.
    /// </summary>
    public static class StringHelper
    {
        /// <summary>
        /// Keeps the '=' padding.
        /// </summary>
        public static string ToWebSafeBase64(byte[] data)
        {
            return Convert.ToBase64String(data).Replace('+', '-').Replace('/', '_');
        }

        /// <summary>
        /// Reads web-safe or plain base64, with or without the '=' padding.
        /// </summary>
        public static byte[] FromWebSafeBase64(string text)
        {
            string s = text.Trim().Replace('-', '+').Replace('_', '/');
            if (s.Length % 4 != 0)
                s = s.PadRight(s.Length + 4 - s.Length % 4, '=');
            return Convert.FromBase64String(s);
        }
    }
}
