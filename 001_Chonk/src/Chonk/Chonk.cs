/*
 * Declares the geometry kinds used to tag shapes, and a static table that stores three texts in
 * one encoded byte array. The static constructor restores the whole array in place once, before
 * any getter can read it. Each getter then decodes its own slice as UTF-8 on first use and returns
 * the cached string on later calls.
 */
using System.Text;

namespace Chonk
{
    public enum GeometryType
    {
        Polyline,
        Circle,
        Ellipse,
        Arc,
        Nurbs,
        Block,
        Hatch,
        Mesh,
        Unknown,
        Line,
        ThreePointCircle
    }
}

namespace Resources
{
    static class StringTable
    {
        /// <summary>
        /// Holds 68 bytes. After the static constructor runs, the three text slices sit end to end
        /// at bytes 0–33, 34–62 and 63–67.
        /// </summary>
        internal static byte[] encodedBytes;

        /// <summary>
        /// One slot per getter. A null slot marks a text not yet decoded, so each getter's ?? check
        /// decodes its slice only while the slot is empty.
        /// </summary>
        internal static string[] cachedStrings = new string[3];

        /// <summary>
        /// Converts the byte range starting at offset and spanning length bytes into a string, then
        /// stores it in slot n so the caller's ?? check finds it next time.
        /// </summary>
        static string Decode(int n, int offset, int length)
        {
            string stringValue = Encoding.UTF8.GetString(encodedBytes, offset, length);
            cachedStrings[n] = stringValue;
            return stringValue;
        }

        public static string GetFirstText()
        {
            // Slot 0 covers bytes 0–33, and the next two getters continue directly at 34 (29
            // bytes) and 63 (5 bytes). The offsets and lengths must stay contiguous and end
            // exactly at the array size.
            return cachedStrings[0] ?? Decode(0, 0, 34);
        }

        public static string GetSecondText()
        {
            return cachedStrings[1] ?? Decode(1, 34, 29);
        }

        public static string GetThirdText()
        {
            return cachedStrings[2] ?? Decode(2, 63, 5);
        }

        static StringTable()
        {
            encodedBytes = new byte[]
            {
                209,
                208,
                136,
                249,
                207,
                221,
                205,
                192,
                199,
                215,
                197,
                211,
                134,
                154,
                132,
                222,
                138,
                198,
                148,
                153,
                247,
                209,
                216,
                216,
                202,
                147,
                141,
                145,
                205,
                134,
                201,
                149,
                247,
                246,
                243,
                242,
                174,
                202,
                232,
                234,
                231,
                163,
                189,
                161,
                253,
                183,
                249,
                169,
                186,
                210,
                246,
                253,
                251,
                231,
                188,
                160,
                178,
                232,
                161,
                236,
                182,
                234,
                233,
                244,
                152,
                153,
                137,
                144
            };

            for (int n = 0; n < encodedBytes.Length; n++)
            {
                // Each byte is XORed with its own index and with 170. XOR undoes itself, so the
                // same step applied to plain bytes would produce the stored table.
                encodedBytes[n] = (byte)(encodedBytes[n] ^ n ^ 170);
            }
        }
    }
}
