/*
 * 惠更斯液位计自有帧格式（无公开规约，本项目约定）：
 *   请求 0x55 addr sum
 *   应答 0x55 addr hi lo sum，读数 = hi*256 + lo
 * sum 为其前所有字节之和的低字节。ReadValueACK 返回读数(≥0)；无应答 -1，过短 -2，
 * 帧头或地址不符 -3，校验和错 -4。
 */
namespace JYProtocol
{
    public static class CHuygens55
    {
        public const byte Head = 0x55;

        public static byte Sum(byte[] data, int len)
        {
            int sum = 0;
            for (int i = 0; i < len; i++)
            {
                sum += data[i];
            }
            // Only the low byte is kept: 0x55 plus 0xC0 is 0x115, giving 0x15.
            return (byte)sum;
        }

        public static byte[] DealSndRqValue(byte addr)
        {
            byte[] ask = new byte[] { Head, addr, 0 };
            // The sum covers head and address, so the request is 3 bytes in all.
            ask[2] = Sum(ask, 2);
            return ask;
        }

        public static int ReadValueACK(byte addr, byte[] data)
        {
            if (data == null)
            {
                return -1;
            }
            if (data.Length < 5)
            {
                return -2;
            }
            if (data[0] != Head || data[1] != addr)
            {
                return -3;
            }
            // Bytes beyond the fifth are ignored.
            if (data[4] != Sum(data, 4))
            {
                return -4;
            }
            // E.g. hi 0x01 and lo 0x2C give 300; readings run from 0 to 65535, so they never clash
            // with the negative codes.
            return data[2] * 256 + data[3];
        }
    }
}
