/*
 * Turns a hex string into bytes, two digits per byte. Maps the server's license error keys to
 * user-facing messages.
 */
namespace WinFormsApp1
{
    public static class HexUtils
    {
        public static byte[] HexStringToBytes(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < hex.Length; i += 2)
            {
                // "0AFF" gives {0x0A, 0xFF}. An odd length makes the last Substring throw.
                bytes[i / 2] = System.Convert.ToByte(hex.Substring(i, 2), 16);
            }
            return bytes;
        }
    }

    internal static class ClientText
    {
        /// <summary>
        /// Null and unknown keys get the generic message.
        /// </summary>
        internal static string LicenseError(string key) => key switch
        {
            "LicenseInvalidFormat" => "Enter an 8-character license key.",
            "LicenseUnknown" => "License key not found.",
            "LicenseDisabled" => "This license key is disabled.",
            "LicenseExpired" => "This license key has expired.",
            _ => "License check failed."
        };
    }
}
