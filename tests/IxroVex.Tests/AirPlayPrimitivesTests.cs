/*
 * Checks three low-level helpers on the AirPlay path: most-significant-bit-first packing in
 * BitBuffer, byte reversal and 4-byte search in Utility, and in-place AES-CBC decryption of a
 * packet's whole blocks.
 */
using System.Linq;
using System.Security.Cryptography;
using Xunit;

namespace IxroVex.Tests
{
    public class AirPlayPrimitivesTests
    {
        [Fact]
        public void BitBufferPacksMostSignificantBitFirstAcrossBytes()
        {
            // The buffer has three bytes but only 16 bits are written below, so the last byte must
            // stay zero.
            var bits = new BitBuffer(3);
            bits.WriteBits(0x5, 3);     // 101
            bits.WriteBits(0xABC, 12);  // 1010 1011 1100
            bits.WriteBits(0x1, 1);     // 1
            // 101 10101 | 0111100 1 | (third byte unused): 1011 0101 0111 1001
            Assert.Equal(new byte[] { 0xB5, 0x79, 0x00 }, bits.Buffer);
        }

        [Fact]
        public void LeReverseAndIndexOfWorkInNetworkOrder()
        {
            var buf = new byte[] { 0, 0, 0, 0, 0x12, 0x34, 0x56, 0x78 };
            // Reverses only the four bytes at offset 4; the leading zeros stay where they are.
            Utility.LeReverse(buf, 4, 4);
            Assert.Equal(new byte[] { 0x78, 0x56, 0x34, 0x12 }, buf.Skip(4).ToArray());
            // 0x12345678 is found at offset 4, where the bytes now read 78 56 34 12; a search with
            // no match returns -1.
            Assert.Equal(4, Utility.IndexOf(buf, 0x12345678));
            Assert.Equal(-1, Utility.IndexOf(new byte[] { 1, 2, 3 }, 0));
        }

        [Fact]
        public void RijndaelDecryptDecryptsWholeBlocksInPlaceAndLeavesTheTail()
        {
            byte[] key = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
            byte[] iv = Enumerable.Range(100, 16).Select(i => (byte)i).ToArray();
            byte[] plain = Enumerable.Range(0, 32).Select(i => (byte)(i * 7)).ToArray();
            byte[] cipher;
            using (var aes = Rijndael.Create())
            {
                aes.Mode = CipherMode.CBC;
                // With no padding, the 32 plain bytes become exactly two 16-byte cipher blocks.
                aes.Padding = PaddingMode.None;
                cipher = aes.CreateEncryptor(key, iv).TransformFinalBlock(plain, 0, plain.Length);
            }
            var packet = new byte[2 + 32 + 5];
            cipher.CopyTo(packet, 2);
            for (int i = 34; i < packet.Length; i++)
                packet[i] = 0xEE;

            // From offset 2, the 37 bytes are two whole blocks (32 bytes) plus the 5-byte 0xEE
            // tail, and only the blocks are decrypted.
            Utility.RijndaelDecrypt(packet, 2, 37, key, iv);

            Assert.Equal(plain, packet.Skip(2).Take(32).ToArray());
            Assert.All(packet.Skip(34), b => Assert.Equal(0xEE, b));
        }
    }
}
