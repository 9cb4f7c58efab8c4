using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace BelmeZa
{
	/// <summary>
	/// Protects the save files with AES-GCM and a key derived in code: a file shows no saved value in
	/// plain form, and a changed, cut or foreign file fails to decrypt. A file holds the 12-byte
	/// nonce, the 16-byte tag, then the cipher text.
	/// </summary>
	public static class EncryptData
	{
		const int m_NonceSize = 12;
		const int m_TagSize = 16;

		static readonly byte[] m_Key = Rfc2898DeriveBytes.Pbkdf2("BelmeZa.EncryptData.SaveFile",
			Encoding.UTF8.GetBytes("BelmeZa.ProfileManager"), 10000, HashAlgorithmName.SHA256, 32);

		/// <summary>
		/// Encrypts a_Input from its position to its end into a_Output; a_Output stays open.
		/// </summary>
		public static void Encrypt(Stream a_Input, Stream a_Output)
		{
			byte[] plain = ReadToEnd(a_Input);
			byte[] nonce = RandomNumberGenerator.GetBytes(m_NonceSize);
			byte[] tag = new byte[m_TagSize];
			byte[] cipher = new byte[plain.Length];
			using (AesGcm aes = new AesGcm(m_Key, m_TagSize))
			{
				aes.Encrypt(nonce, plain, cipher, tag);
			}
			a_Output.Write(nonce, 0, nonce.Length);
			a_Output.Write(tag, 0, tag.Length);
			a_Output.Write(cipher, 0, cipher.Length);
			a_Output.Flush();
		}

		/// <summary>
		/// Decrypts a_Input from its position to its end into a_Output, then puts a_Output back where
		/// the plain data starts, since the callers read it straight after. Throws a
		/// CryptographicException when the file was changed, cut or written with another key.
		/// </summary>
		public static void Decrypt(Stream a_Input, Stream a_Output)
		{
			byte[] data = ReadToEnd(a_Input);
			if (data.Length < m_NonceSize + m_TagSize)
			{
				throw new CryptographicException("EncryptData: the file is too short to be a save file");
			}
			byte[] plain = new byte[data.Length - m_NonceSize - m_TagSize];
			using (AesGcm aes = new AesGcm(m_Key, m_TagSize))
			{
				aes.Decrypt(data.AsSpan(0, m_NonceSize), data.AsSpan(m_NonceSize + m_TagSize),
					data.AsSpan(m_NonceSize, m_TagSize), plain);
			}
			long start = a_Output.CanSeek ? a_Output.Position : 0;
			a_Output.Write(plain, 0, plain.Length);
			if (a_Output.CanSeek)
			{
				a_Output.Position = start;
			}
		}

		static byte[] ReadToEnd(Stream a_Input)
		{
			using (MemoryStream buffer = new MemoryStream())
			{
				a_Input.CopyTo(buffer);
				return buffer.ToArray();
			}
		}
	}
}
