//Helper for handling Base64 encoding and decoding
using System;
using System.Text;

namespace bridaNia.Helpers
{
    public static class Base64Helper

    {
        /// <summary>
        /// Encodes the text's UTF-8 bytes, so "hi" (bytes 0x68 0x69) becomes "aGk="; a null
        /// argument throws.
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }
        public static string Base64Decode(string base64EncodedData)
        {
            // Malformed Base64 throws FormatException, which is not caught here.
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            // Byte sequences that are not valid UTF-8 become replacement characters.
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }
    }
}
