/*
 * Checks frame building and reply parsing in CModbus and CHuygens55 directly on byte arrays, with
 * no device involved. The parsers report failure as a negative number, null or a nonzero code.
 */
using JYModbus;
using JYProtocol;
using NUnit.Framework;

namespace JYCommon.Tests
{
    [TestFixture, Order(4)]
    public class FrameTests
    {
        [Test]
        public void RequestsEndWithTheModbusCrcLowByteFirst()
        {
            // The frame holds the address, function 3, start 0 and count 10 as big-endian words,
            // then the CRC; WriteCoil encodes on as FF 00.
            Assert.That(CModbus.ReadHolding(1, 0, 10), Is.EqualTo(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A, 0xC5, 0xCD }));
            Assert.That(CModbus.WriteCoil(1, 1, true), Is.EqualTo(new byte[] { 0x01, 0x05, 0x00, 0x01, 0xFF, 0x00, 0xDD, 0xFA }));
        }

        [Test]
        public void FaultyRepliesGiveTheValuesTheRetryLoopsTreatAsFailure()
        {
            byte[] coilOn = { 0x01, 0x01, 0x01, 0x01, 0x90, 0x48 };
            // A well-formed coil reply gives 1. A null reply, a reply cut before its CRC, another
            // address, the discrete-input parser and a changed CRC byte each give a negative
            // value.
            Assert.That(CModbus.ReadCoilACK(1, coilOn), Is.EqualTo(1));
            Assert.That(CModbus.ReadCoilACK(1, null), Is.Negative);
            Assert.That(CModbus.ReadCoilACK(1, new byte[] { 0x01, 0x01, 0x01, 0x01 }), Is.Negative);
            Assert.That(CModbus.ReadCoilACK(2, coilOn), Is.Negative);
            Assert.That(CModbus.ReadDIACK(1, coilOn), Is.Negative);
            Assert.That(CModbus.ReadCoilACK(1, new byte[] { 0x01, 0x01, 0x01, 0x01, 0x90, 0x49 }), Is.Negative);

            byte[] holding = { 0x01, 0x03, 0x02, 0x00, 0x2A, 0x39, 0x9B };
            // The data bytes come back only when the byte count fits the requested register count.
            // Asking for two registers, using the input-register parser, or changing a data byte
            // gives null.
            Assert.That(CModbus.ReadHoldingACK(1, 0, 1, holding), Is.EqualTo(new byte[] { 0x00, 0x2A }));
            Assert.That(CModbus.ReadHoldingACK(1, 0, 2, holding), Is.Null);
            Assert.That(CModbus.ReadInputRegACK(1, 0, 1, holding), Is.Null);
            holding[4] = 0x2B;
            Assert.That(CModbus.ReadHoldingACK(1, 0, 1, holding), Is.Null);

            byte[] written = { 0x01, 0x10, 0x00, 0x08, 0x00, 0x02, 0xC0, 0x0A };
            // A write reply must echo the start, so asking for 9 against an echo of 8 fails. For a
            // coil, the request's own bytes are accepted as the reply, but the frame for the other
            // value is not.
            Assert.That(CModbus.WriteHoldingACK(1, 8, 2, written), Is.EqualTo(0));
            Assert.That(CModbus.WriteHoldingACK(1, 9, 2, written), Is.Not.EqualTo(0));
            Assert.That(CModbus.WriteCoilACK(1, 1, true, CModbus.WriteCoil(1, 1, true)), Is.EqualTo(0));
            Assert.That(CModbus.WriteCoilACK(1, 1, true, CModbus.WriteCoil(1, 1, false)), Is.Not.EqualTo(0));
        }

        [Test]
        public void Huygens55ReplyGivesTheReadingOrAFailure()
        {
            Assert.That(CHuygens55.DealSndRqValue(3), Is.EqualTo(new byte[] { 0x55, 0x03, 0x58 }));
            // The bytes 04 D2 after the address give 1234. Another address, a changed last byte or
            // a short reply gives a negative value.
            Assert.That(CHuygens55.ReadValueACK(3, new byte[] { 0x55, 0x03, 0x04, 0xD2, 0x2E }), Is.EqualTo(1234));
            Assert.That(CHuygens55.ReadValueACK(4, new byte[] { 0x55, 0x03, 0x04, 0xD2, 0x2E }), Is.Negative);
            Assert.That(CHuygens55.ReadValueACK(3, new byte[] { 0x55, 0x03, 0x04, 0xD2, 0x2F }), Is.Negative);
            Assert.That(CHuygens55.ReadValueACK(3, new byte[] { 0x55, 0x03, 0x04 }), Is.Negative);
        }
    }
}
