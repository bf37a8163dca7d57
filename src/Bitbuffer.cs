/*
 * Packs values most significant bit first into a fixed byte array that starts as all zeros, ORing
 * each piece in while a byte cursor and a bit cursor track the next free bit. EncodeALAC in
 * RTPStream uses it to build each packet payload.
 */
using System;

internal class BitBuffer
{
    private byte[] buffer;

    public byte[] Buffer
    {
        get { return buffer; }
    }

    private byte[] masks = new byte[]{0x01, 0x03, 0x07, 0x0F,
											 0x1F, 0x3F, 0x7F, 0xFF};
    /// <summary>
    /// Bits already filled in buffer[byteOffset], from 0 to 7; a byte that reaches 8 moves the
    /// cursor to the next byte.
    /// </summary>
    private int bitOffset = 0;
    private int byteOffset = 0;

    public BitBuffer(int length)
    {
        buffer = new byte[length];
    }


    public void WriteBits(int data, int numbits)
    {
        // First the free low bits of a partly filled byte take the highest bits of data.
        if (bitOffset != 0 && bitOffset + numbits > 8)
        {
            int bitsLeft = 8 - bitOffset;
            byte tempByte = (byte)(data >> (numbits - bitsLeft) << (8 - bitOffset - bitsLeft));
            buffer[byteOffset] |= tempByte;

            numbits -= bitsLeft;
            bitOffset = 0;
            byteOffset++;
        }

        // Whole bytes are then taken from the highest bits that remain.
        while (numbits >= 8)
        {
            byte tempByte = (byte)((data >> (numbits - 8)) & 0xFF);
            buffer[byteOffset] |= tempByte;

            numbits -= 8;
            bitOffset = 0;
            byteOffset++;
        }

        if (numbits > 0)
        {
            // Leftover bits go to the top of the current byte: with bitOffset 0, WriteBits(1, 3)
            // ORs in 0x20.
            byte tempByte = (byte)(((data & masks[numbits]) << (8 - bitOffset - numbits)));
            buffer[byteOffset] |= tempByte;

            bitOffset += numbits;

            if (bitOffset == 8)
            {
                byteOffset++;
                bitOffset = 0;
            }
        }
    }
}
