/*
 * Encrypts and decrypts settings strings with an AES key that PBKDF2 derives from a password,
 * using the cipher, KDF, salt and iteration count from stored metadata. The constructor fixes
 * these parameters and derives the key once. The string methods wrap the byte-level Encrypt and
 * Decrypt in Base64, and pass text through unchanged when there is no key. Each encrypted blob
 * begins with a marker, a KDF byte, a cipher byte and the IV, and Decrypt checks them before
 * decrypting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.SystemData
{
	public class Encryption : IDisposable
	{
		#region Crypto Setup

		public enum CipherMode
		{
			None,
			AES_128_CBC,  // MS FIPS 197
			AES_192_CBC,  // MS FIPS 197
			AES_256_CBC,  // MS FIPS 197
			AES_128_GCM,  // NSA Suite B: http://csrc.nist.gov/CryptoToolkit/modes/proposedmodes/gcm/gcm-spec.pdf 
			AES_192_GCM,  // NSA Suite B
			AES_256_GCM,  // NSA Suite B
		}

		public enum KeyDerivationFunction
		{
			PBKDF2,  // RFC 2898: http://tools.ietf.org/html/rfc2898
		}

		internal static RandomNumberGenerator RNG = RandomNumberGenerator.Create();
		private byte[] m_key;

		public CipherMode Cipher { get; private set; }
		public KeyDerivationFunction KDF { get; private set; }
		public byte[] Salt { get; private set; } = new byte[0];
		public int Iterations { get; private set; }
		/// <summary>
		/// There is no entry for None, so DeriveKey throws KeyNotFoundException when Cipher is
		/// None.
		/// </summary>
		private Dictionary<CipherMode, int> KeySize = new Dictionary<CipherMode, int>()
		{
			{ CipherMode.AES_128_CBC, 16 },
			{ CipherMode.AES_192_CBC, 24 },
			{ CipherMode.AES_256_CBC, 32 },
			{ CipherMode.AES_128_GCM, 16 },
			{ CipherMode.AES_192_GCM, 24 },
			{ CipherMode.AES_256_GCM, 32 },
		};

		/// <summary>
		/// Fixed ASCII marker at the start of every blob Encrypt writes; the string Decrypt also
		/// uses its Base64 form to detect nested layers.
		/// </summary>
		private readonly byte[] header = Encoding.ASCII.GetBytes("XDAT-P");

		public Encryption(SecureString password, Britetec.SystemData.SQL.DAO.Metadata.KnownProperties properties)
		{
			// A missing name keeps the enum default (None or PBKDF2), and an unknown name makes
			// Enum.Parse throw. All four parameters must be set before DeriveKey runs, because it
			// reads them.
			if(null != properties.Cipher)
				this.Cipher = (CipherMode)System.Enum.Parse(typeof(CipherMode), properties.Cipher);
			if(null != properties.KDF)
				this.KDF = (KeyDerivationFunction)System.Enum.Parse(typeof(KeyDerivationFunction), properties.KDF);
			this.Salt = properties.Salt;
			this.Iterations = properties.Iterations;
			// A null or empty password leaves m_key null, which makes both string methods return
			// their input unchanged.
			if(null != password && password.Length > 0)
				this.m_key = DeriveKey(password);
		}

		#endregion

		#region Encryption Functions

		public bool NotEncrypted => (null == this.m_key || 0 == this.m_key.Length);
		public bool Encrypted => (null != this.m_key && 0 < this.m_key.Length);

		/// <summary>
		/// Any failure, such as bad Base64 or a wrong header, is thrown to the caller.
		/// </summary>
		public string Decrypt(string data, Encoding encoding, bool gc = false)
		{
			if(NotEncrypted)
				return data;
			try
			{
				var raw = Convert.FromBase64String(data);
				var result = Decrypt(raw, m_key, encoding);
				var result64 = Convert.ToBase64String(header);
				// Plaintext that begins with the header's Base64 form is itself encrypted, so it
				// is decrypted again until a layer without the marker remains.
				if(result.StartsWith(result64))
					return Decrypt(result, encoding, gc);
				else
					return result;
			}
			catch(Exception) { throw; }
			finally
			{
				if(gc)
				{
					GC.Collect();
					GC.WaitForPendingFinalizers();
					GC.Collect();
				}
			}
		}

		public string EncryptToBase64(string data, Encoding encoding, bool gc)
		{
			if (NotEncrypted)
				return data;
			var raw = encoding.GetBytes(data);
			try
			{
				var hdr64 = Convert.ToBase64String(header);
				return Convert.ToBase64String(Encrypt(raw, m_key));
			}
			finally
			{
				// Overwrites the plaintext bytes with random data, even when encryption throws.
				RNG.GetBytes(raw);
				if(gc)
				{
					GC.Collect();
					GC.WaitForPendingFinalizers();
					GC.Collect();
				}
			}
		}

		public void Dispose()
		{
			if (null != m_key)
			{
				RNG.GetBytes(m_key, 0, m_key.Length);
				GC.Collect();
				GC.WaitForPendingFinalizers();
				GC.Collect();
			}
		}

		#endregion

		#region Core Implementation

		/// <summary>
		/// Returns KeySize[Cipher] bytes, for example 32 for AES_256_CBC; key is only set inside
		/// the callback, so it stays null unless the callback runs.
		/// </summary>
		public byte[] DeriveKey(SecureString passphrase)
		{
			byte[] key = null;
			SecureStringTools.Use(passphrase, pass =>
			{
				if(KeyDerivationFunction.PBKDF2 == this.KDF)
				{
					using (var derive = new Rfc2898DeriveBytes(pass, this.Salt, this.Iterations))
						key = derive.GetBytes(this.KeySize[this.Cipher]);
				}
				else
					throw new NotSupportedException(string.Format("Method {0} not supported", this.KDF));
			});
			return key;
		}

		/// <summary>
		/// For AES_128_CBC the expected layout is 6 marker bytes, KDF byte 0, cipher byte 1 and a
		/// 16-byte IV, so the ciphertext starts at offset 24.
		/// </summary>
		public string Decrypt(byte[] data, byte[] key, Encoding encoding)
		{
			switch (Cipher)
			{
				#region Suite B - GCM, CCM, XTS
				case CipherMode.AES_128_GCM:
				case CipherMode.AES_192_GCM:
				case CipherMode.AES_256_GCM:
					throw new NotSupportedException(".NET Core 3 required");
				#endregion
				#region MS FIPS 197 - CBC, CFB, ECB
				case CipherMode.AES_128_CBC:
				case CipherMode.AES_192_CBC:
				case CipherMode.AES_256_CBC:
					var aes = new AesManaged();
					aes.Mode = System.Security.Cryptography.CipherMode.CBC;
					using (var reader = new BinaryReader(new MemoryStream(data)))
					{
						// Data shorter than the marker plus two bytes makes ReadBytes return fewer
						// bytes, and the index checks then throw.
						var bhdr = reader.ReadBytes(header.Length + 2);
						for (int i = 0; i < header.Length; i++)
							if (bhdr[i] != header[i])
								throw new Exception("Invalid data header");
						if (bhdr[header.Length] != (byte)this.KDF)
							throw new Exception("Invalid key derivation function");
						if (bhdr[header.Length + 1] != (byte)this.Cipher)
							throw new Exception("Invalid cipher");

						var nonce = reader.ReadBytes(aes.BlockSize / 8);
						aes.BlockSize = nonce.Length * 8;
						aes.KeySize = key.Length * 8;

						var offset = reader.BaseStream.Position;
						var length = reader.BaseStream.Length;

						// Decryption starts at the stream's current position, so only the bytes
						// after the IV are decrypted; a byte order mark in the plaintext can
						// change the encoding the StreamReader uses.
						using (var decrypt = aes.CreateDecryptor(key, nonce))
						using (var cryptoStream = new CryptoStream(reader.BaseStream, decrypt, CryptoStreamMode.Read))
						using (var streamReader = new StreamReader(cryptoStream, encoding, true))
							return streamReader.ReadToEnd();
					}
				#endregion
				default: throw new NotSupportedException();
			}
		}

		public byte[] Encrypt(byte[] data, byte[] key)
		{
			switch (Cipher)
			{
				#region Suite B - GCM, CCM, XTS
				case CipherMode.AES_128_GCM:
				case CipherMode.AES_192_GCM:
				case CipherMode.AES_256_GCM: 
					throw new NotSupportedException(".NET Core 3 required");
				#endregion
				#region MS FIPS 197 - CBC, CFB, ECB
				case CipherMode.AES_128_CBC:
				case CipherMode.AES_192_CBC:
				case CipherMode.AES_256_CBC:
					var aes = new AesManaged()
					{
						Mode = System.Security.Cryptography.CipherMode.CBC,
						BlockSize = 128,
						KeySize = this.KeySize[this.Cipher] * 8,
						Key = key
					};
					// A fresh IV on each call gives different output for the same text; the IV is
					// written unencrypted so that Decrypt can read it back.
					aes.GenerateIV();
					using (var writer = new MemoryStream())
					{
						writer.Write(header, 0, header.Length);
						writer.WriteByte((byte)this.KDF);
						writer.WriteByte((byte)this.Cipher);
						writer.Write(aes.IV, 0, aes.IV.Length);
						using (var encrypt = aes.CreateEncryptor())
						{
							// Disposing the CryptoStream flushes the final padded block into
							// writer before ToArray, which still works after the MemoryStream has
							// been closed.
							using (var cryptoStream = new CryptoStream(writer, encrypt, CryptoStreamMode.Write))
							{
								cryptoStream.Write(data, 0, data.Length);
							}
							return writer.ToArray();
						}
					}
				#endregion
				default: return null;
			}
		}

		#endregion
	}
}
