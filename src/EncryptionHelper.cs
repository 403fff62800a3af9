/*
 * Decrypts DES-encrypted byte arrays with a key and IV read from a scene component that is found
 * once and then cached. The overload without a key ring builds a ring from that component's fields
 * and hands it to the key ring overload. That overload decrypts in memory and fits the result to
 * the caller's size. Decryption errors come back as null.
 */
using System.Security.Cryptography;
using System;
using System.IO;
using UnityEngine;

public class EncryptionHelper : MonoBehaviour
{
	private static EncryptionHelper s_instance = null;

	public static EncryptionHelper Instance
	{
		get
		{
			// Once a component is found it is cached; until one exists, every access searches the
			// scene again.
			if (s_instance == null)
				s_instance = FindObjectOfType(typeof(EncryptionHelper)) as EncryptionHelper;
			return s_instance;
		}
	}

	[SerializeField]
	private byte[] Key;	//24 byte
	[SerializeField]
	private byte[] IV;	//8


    [Serializable]
	public class KeyRing
	{
		public byte[] Key { get; set; }	//24 byte
		public byte[] IV { get; set; }	//8
	}

	// Used for Decrypting encrypted Data
	public static byte[] DecryptData(int size, byte[] encryptedData)
	{
		KeyRing keyRing = null;
		byte[] clearText = null;
		if (Instance != null)
		{
			keyRing = new KeyRing
			{
				Key = Instance.Key,
				IV = Instance.IV,
			};

			clearText = DecryptData(size, keyRing, encryptedData);
		}
		return clearText;
	}
	public static byte[] DecryptData(int size, KeyRing keyRing, byte[] encryptedData)
	{
		if (keyRing != null)
		{
			byte[] data = DecryptFromMemory(encryptedData, keyRing.Key, keyRing.IV);
			if (data != null)
			{
				// Cuts or zero-extends the plaintext to exactly size bytes, e.g. 16 decrypted
				// bytes with size 10 keep the first 10.
				Array.Resize<byte>(ref data, size);
				return data;
			}
			return null;
		}
		else
		{
			// With no key ring, the input is passed back unchanged, as if it were not encrypted.
			return encryptedData;
		}
	}

	private static MD5 s_hasher;

	private static MD5 Hasher
	{
		get
		{
			if (s_hasher == null)
			{

				s_hasher = MD5.Create();
			}
			return s_hasher;
		}
	}

	// Decrypt data from memory
	public static byte[] DecryptFromMemory(byte[] data, byte[] key, byte[] IV)
	{
		try
		{
			// Create a new DESCryptoServiceProvider
			DESCryptoServiceProvider DESalg = new DESCryptoServiceProvider();
			// Create a decrytor to perform the stream transform.
			ICryptoTransform decryptor = DESalg.CreateDecryptor(key, IV);

			//Quick and Dirty decryption
			byte[] plaintext = decryptor.TransformFinalBlock(data, 0, data.Length);
			return plaintext;
		}
		catch (CryptographicException)
		{
			// A wrong key or IV, or bad padding, ends here and yields null.
			return null;
		}
	}
}
