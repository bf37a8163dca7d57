/*
 * Byte-array helpers: an in-place reverse that runs only on little-endian hosts, a search over
 * 4-byte aligned words, and in-place AES-CBC decryption without padding.
 */
using System;
using System.IO;
using System.Security.Cryptography;

public class Utility
{

	/// <summary>
	/// ReverseBytes in provided array, but only if LittleEndian
	/// </summary>
	public static void LeReverse(byte[] arr, int index, int length)
	{
		if (BitConverter.IsLittleEndian)
		{
			Array.Reverse(arr, index, length);
		}
	}

	public static void LeReverse(byte[] arr)
	{
		LeReverse(arr, 0, arr.Length);
	}

	
 /// <summary>
 /// find index of value inside array
 /// </summary>
	public static int IndexOf(byte[] buf, UInt32 val) {
		// Compares host-order 32-bit words at offsets 0, 4, 8 and so on; a trailing group under 4
		// bytes is never checked.
		for (int i = 0; i < buf.Length - 3; i += 4) {
			if (BitConverter.ToUInt32(buf, i) == val)
				return i;
		}
		return -1;
	}
	
	/// <summary>
	/// Decrypt Rijndael 128
	/// </summary>
	
	public static void RijndaelDecrypt(byte[] Buf, Int32 Offset, Int32 Count, byte[] Key, byte[] IV){
		Rijndael crypto;
		crypto=Rijndael.Create();
		crypto.Mode=CipherMode.CBC;
		crypto.Padding=PaddingMode.None;
		MemoryStream mstem=new MemoryStream();
		ICryptoTransform de;
		de=crypto.CreateDecryptor(Key, IV);
		CryptoStream cstem=new CryptoStream(mstem, de, CryptoStreamMode.Write);
		// Only whole 16-byte blocks are decrypted in place: a Count of 40 rewrites 32 bytes, and
		// the last 8 stay as they were.
		cstem.Write(Buf, Offset, Count/16*16);
		cstem.Close();
		mstem.ToArray().CopyTo(Buf, Offset);
	}	
	
}
