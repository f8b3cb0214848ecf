/*
 * Modbus RTU frames: address, function code, data and a CRC-16 (poly 0xA001, init 0xFFFF) sent low
 * byte first. The request builders return whole frames; the ACK parsers take the reply as read
 * from the port (null when nothing came) and give the callers' retry loops their conventions:
 * reads return 0/1 or the register bytes, writes return 0 when the echo matches; a missing reply
 * gives -1 (null), a short one -2, one for another address or function -3, a bad CRC -4, and a
 * write echo that differs from the request -5.
 */
using System;

namespace JYModbus
{
    public static class CModbus
    {
        /// <summary>
        /// Only the first len bytes count, which lets Check leave out a reply's two trailing CRC
        /// bytes.
        /// </summary>
        public static ushort CRC16(byte[] data, int len)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < len; i++)
            {
                crc ^= data[i];
                for (int b = 0; b < 8; b++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }

        /// <summary>
        /// 加CRC组帧
        /// </summary>
        private static byte[] Frame(params byte[] body)
        {
            byte[] frame = new byte[body.Length + 2];
            Array.Copy(body, frame, body.Length);
            ushort crc = CRC16(body, body.Length);
            // The low byte is placed first, the reverse of the high-first register fields in
            // Request.
            frame[body.Length] = (byte)(crc & 0xFF);
            frame[body.Length + 1] = (byte)(crc >> 8);
            return frame;
        }

        private static byte[] Request(byte addr, byte func, ushort start, ushort value)
        {
            // Reads and single writes share this 6-byte body; e.g. start 0x0102 becomes bytes 0x01
            // then 0x02.
            return Frame(addr, func, (byte)(start >> 8), (byte)start, (byte)(value >> 8), (byte)value);
        }

        /// <summary>
        /// 校验应答：0 正确，否则为负
        /// </summary>
        private static int Check(byte addr, byte func, byte[] data, int len)
        {
            if (data == null)
            {
                return -1;
            }
            // len is the size the reply must have; longer data passes, since only the first len
            // bytes are examined.
            if (data.Length < len)
            {
                return -2;
            }
            // Every caller passes len of 5 or more, so these indexes exist once the length test
            // passes.
            if (data[0] != addr || data[1] != func)
            {
                return -3;
            }
            // The CRC covers all but the last two expected bytes and is compared low byte first,
            // as Frame writes it.
            ushort crc = CRC16(data, len - 2);
            if (data[len - 2] != (byte)(crc & 0xFF) || data[len - 1] != (byte)(crc >> 8))
            {
                return -4;
            }
            return 0;
        }

        public static byte[] ReadCoil(byte addr, ushort reg)
        {
            return Request(addr, 0x01, reg, 1);
        }

        public static byte[] ReadDI(byte addr, ushort reg)
        {
            return Request(addr, 0x02, reg, 1);
        }

        public static byte[] ReadHolding(byte addr, ushort start, ushort num)
        {
            return Request(addr, 0x03, start, num);
        }

        public static byte[] ReadInputReg(byte addr, ushort start, ushort num)
        {
            return Request(addr, 0x04, start, num);
        }

        public static byte[] WriteCoil(byte addr, ushort reg, bool onoff)
        {
            // Modbus encodes on as 0xFF00 and off as 0x0000.
            return Request(addr, 0x05, reg, (ushort)(onoff ? 0xFF00 : 0x0000));
        }

        public static byte[] WriteHolding(byte addr, ushort start, ushort num, byte[] bytes)
        {
            // Layout: the 6-byte header, a byte count, then the register bytes; num 2 gives an
            // 11-byte body and a 13-byte frame, and bytes must hold at least num*2 bytes.
            byte[] body = new byte[7 + num * 2];
            // Only the first 6 bytes of the request frame are taken, leaving out its CRC so Frame
            // computes one over the whole body.
            Array.Copy(Request(addr, 0x10, start, num), body, 6);
            body[6] = (byte)(num * 2);
            Array.Copy(bytes, 0, body, 7, num * 2);
            return Frame(body);
        }

        private static int ReadBitACK(byte addr, byte func, byte[] data)
        {
            // A one-bit reply is address, function, byte count, one data byte and two CRC bytes,
            // hence 6; the requested bit is bit 0 of data[3].
            int ret = Check(addr, func, data, 6);
            if (ret != 0)
            {
                return ret;
            }
            return data[3] & 0x01;
        }

        public static int ReadCoilACK(byte addr, byte[] data)
        {
            return ReadBitACK(addr, 0x01, data);
        }

        public static int ReadDIACK(byte addr, byte[] data)
        {
            return ReadBitACK(addr, 0x02, data);
        }

        private static byte[] ReadRegACK(byte addr, byte func, ushort num, byte[] data)
        {
            // Expected length is 3 header bytes, num*2 data bytes and 2 CRC bytes; any failure,
            // including a byte count other than num*2, gives null instead of a negative code.
            if (Check(addr, func, data, 5 + num * 2) != 0 || data[2] != num * 2)
            {
                return null;
            }
            byte[] regs = new byte[num * 2];
            Array.Copy(data, 3, regs, 0, regs.Length);
            return regs;
        }

        public static byte[] ReadHoldingACK(byte addr, ushort start, ushort num, byte[] data)
        {
            return ReadRegACK(addr, 0x03, num, data);
        }

        public static byte[] ReadInputRegACK(byte addr, ushort start, ushort num, byte[] data)
        {
            return ReadRegACK(addr, 0x04, num, data);
        }

        /// <summary>
        /// 写应答与请求的前6字节一致
        /// </summary>
        private static int EchoACK(byte[] request, byte[] data)
        {
            // Write replies are 8 bytes; Check compares address and function, the loop compares
            // the start and value bytes.
            int ret = Check(request[0], request[1], data, 8);
            if (ret != 0)
            {
                return ret;
            }
            for (int i = 2; i < 6; i++)
            {
                if (data[i] != request[i])
                {
                    return -5;
                }
            }
            return 0;
        }

        public static int WriteCoilACK(byte addr, ushort reg, bool onoff, byte[] data)
        {
            return EchoACK(WriteCoil(addr, reg, onoff), data);
        }

        public static int WriteHoldingACK(byte addr, ushort start, ushort num, byte[] data)
        {
            // An FC16 reply echoes start and count but not the data, so the bare 6-byte header,
            // not the full WriteHolding frame, is the comparison target.
            return EchoACK(Request(addr, 0x10, start, num), data);
        }
    }
}
