// Replacement of the Java runtime (java.math) for the translated decrypter, over System.Numerics.
namespace java.math
{
    public class BigInteger
    {
        private readonly System.Numerics.BigInteger value;

        /// <summary>Parses an optionally signed number in the radix (2..36); no blanks allowed.</summary>
        public BigInteger(string val, int radix)
        {
            if (val == null) throw new java.lang.NullPointerException();
            if (val.Length == 0) throw new java.lang.NumberFormatException("Zero length BigInteger");
            if (radix < 2 || radix > 36) throw new java.lang.NumberFormatException("Radix out of range");
            int start = 0;
            bool negative = false;
            if (val[0] == '-' || val[0] == '+') { negative = val[0] == '-'; start = 1; }
            if (start == val.Length) throw new java.lang.NumberFormatException("Zero length BigInteger");
            var v = System.Numerics.BigInteger.Zero;
            for (int i = start; i < val.Length; i++)
            {
                char c = val[i];
                int d = c >= '0' && c <= '9' ? c - '0' : c >= 'a' && c <= 'z' ? c - 'a' + 10 : c >= 'A' && c <= 'Z' ? c - 'A' + 10 : 99;
                if (d >= radix) throw new java.lang.NumberFormatException("For input string: \"" + val + "\"" + (radix == 10 ? "" : " under radix " + radix));
                v = v * radix + d;
            }
            value = negative ? -v : v;
        }

        /// <summary>Big-endian two's complement in the fewest bytes, sign bit included (so a leading 0x00 when the top bit is set).</summary>
        public byte[] toByteArray()
        {
            byte[] bytes = value.ToByteArray();
            System.Array.Reverse(bytes);
            return bytes;
        }
    }
}
