// Stand-in for the encryptor (LMirman.Utilities.Encryption): AES with a fixed key, IV stored in front.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace LMirman.Utilities.Encryption
{
	public class Encryptor
	{
		private readonly byte[] key;

		public Encryptor(string passphrase)
		{
			using (SHA256 sha = SHA256.Create())
			{
				key = sha.ComputeHash(Encoding.UTF8.GetBytes(passphrase));
			}
		}

		public byte[] Encrypt(byte[] data)
		{
			using (Aes aes = Aes.Create())
			{
				aes.Key = key;
				aes.GenerateIV();
				using (MemoryStream stream = new MemoryStream())
				{
					stream.Write(aes.IV, 0, aes.IV.Length);
					using (CryptoStream crypto = new CryptoStream(stream, aes.CreateEncryptor(), CryptoStreamMode.Write))
					{
						crypto.Write(data, 0, data.Length);
					}
					return stream.ToArray();
				}
			}
		}

		/// <summary>Throws CryptographicException when the bytes were not made by this key.</summary>
		public byte[] Decrypt(byte[] data)
		{
			using (Aes aes = Aes.Create())
			{
				aes.Key = key;
				int ivLength = aes.BlockSize / 8;
				if (data == null || data.Length < ivLength * 2)
				{
					throw new CryptographicException("Data is too short to be encrypted content.");
				}
				byte[] iv = new byte[ivLength];
				Array.Copy(data, iv, ivLength);
				aes.IV = iv;
				using (ICryptoTransform decryptor = aes.CreateDecryptor())
				{
					return decryptor.TransformFinalBlock(data, ivLength, data.Length - ivLength);
				}
			}
		}

		public byte[] EncryptString(string text) => Encrypt(Encoding.UTF8.GetBytes(text));

		public string DecryptString(byte[] data) => Encoding.UTF8.GetString(Decrypt(data));
	}
}

/// <summary>
/// The callers write `Encryption.DefaultEncryptor` with only `using LMirman.Utilities;`, while
/// `LMirman.Utilities.Encryption` is the namespace of Encryptor; a class and a namespace cannot share
/// that name, so the class sits in the global namespace, where those callers' lookup finds it.
/// </summary>
public static class Encryption
{
	public static readonly LMirman.Utilities.Encryption.Encryptor DefaultEncryptor =
		new LMirman.Utilities.Encryption.Encryptor("LMirman.Utilities.DefaultEncryptor");
}
