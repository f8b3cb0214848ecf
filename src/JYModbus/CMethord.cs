/*
 * Joins two byte arrays for the Modbus code, treating null as empty, on top of the JYMethord
 * helper.
 */
namespace JYModbus
{
    public static class CMethord
    {
        /// <summary>
        /// 拼接两个数组，任一可为null
        /// </summary>
        public static byte[] byteadd(byte[] a, byte[] b)
        {
            a = a ?? new byte[0];
            b = b ?? new byte[0];
            return JYMethord.CMethord.byteadd(a, a.Length, b, b.Length);
        }
    }
}
