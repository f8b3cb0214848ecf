/*
 * Small byte-array helpers: copying a prefix, joining two prefixes and turning 16-bit values into
 * bytes, high byte first.
 */
using System;

namespace JYMethord
{
    public static class CMethord
    {
        /// <summary>
        /// 取数组前count个字节
        /// </summary>
        public static byte[] byteadd(byte[] bytes, int count)
        {
            byte[] ret = new byte[count];
            // Array.Copy throws when count exceeds bytes.Length; a count of 0 gives an empty
            // array.
            Array.Copy(bytes, ret, count);
            return ret;
        }

        /// <summary>
        /// 拼接a的前alen个字节和b的前blen个字节
        /// </summary>
        public static byte[] byteadd(byte[] a, int alen, byte[] b, int blen)
        {
            byte[] ret = new byte[alen + blen];
            Array.Copy(a, ret, alen);
            Array.Copy(b, 0, ret, alen, blen);
            return ret;
        }

        /// <summary>
        /// ushort数组转字节，高字节在前
        /// </summary>
        public static byte[] ushorttobyte(ushort[] src)
        {
            byte[] ret = new byte[src.Length * 2];
            for (int i = 0; i < src.Length; i++)
            {
                // E.g. 0x1234 becomes 0x12 then 0x34; the byte cast keeps only the low eight bits.
                ret[i * 2] = (byte)(src[i] >> 8);
                ret[i * 2 + 1] = (byte)src[i];
            }
            return ret;
        }
    }
}
