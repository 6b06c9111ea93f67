/*
 * Produces uppercase hex digests. It can hash UTF-8 strings with SHA-256 or MD5, or stream a file
 * through SHA-256 while skipping a byte range. The file variant first feeds a fixed salt and then
 * reads buflen-sized chunks. The skipped range is given by location and size and may span several
 * chunks. Every digest is rendered by ToHexString.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Mango.Serialization
{
	public class HashValidationError : Exception
	{
		public HashValidationError(string msg)
			: base(msg)
		{
		}
	}

    public static class HashUtil
    {
		public const string EmptySHA256 =
			"0000000000000000000000000000000000000000000000000000000000000000";
		
		public static string SHA256Hash(string input)
		{
			using (HashAlgorithm hasher = SHA256.Create())
            {
                return HashString(input, hasher);
            }		
		}

		public static string MD5Hash(string input)
		{
			using (HashAlgorithm hasher = MD5.Create())
			{
				return HashString(input, hasher);
			}
		}

		public static string ComputeHash(string fileName, int size, long location)
		{
			return ComputeHash(fileName, size, location, 4096);
		}

		public static string ComputeHash(string fileName, int size, long location, int buflen)
		{
			HashAlgorithm hasher = new SHA256Managed();

			// Mix in some 'salt' in case the asset is completely empty.
			byte[] buf = new byte[buflen];
			string str = "This is some salt for your tasty hash";
			byte[] salt = Encoding.UTF8.GetBytes(str);

			// The salt goes in before any file bytes, so even an empty file hashes over non-empty
			// input.
			hasher.TransformBlock(salt, 0, salt.Length, salt, 0);
			
			using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				while (true)
				{
					int read = fs.Read(buf, 0, buflen);
					if (read == 0)
						break;
					
					// For example, with buflen 4096, location 5000 and size 10, the first chunk is
					// hashed whole and location drops to 904. The second chunk then hashes bytes
					// 0–903, skips 904–913 and hashes from 914. Once size is 0, every later chunk
					// takes this branch even though location has gone negative.
					if (location >= read || size == 0)
					{
						// These bytes lie outside the excluded range, so fold them into the hash
						hasher.TransformBlock(buf, 0, read, buf, 0);
						location -= read;
						continue;
					}

					// Fold the bytes up until the location is hit
					if (location > 0)
						hasher.TransformBlock(buf, 0, (int)location, buf, 0);

					// And the bytes after the excluded range
					if (location + size < read)
					{
						int offset = (int)location + size;
						hasher.TransformBlock(buf, offset, read - offset, buf, offset);
						size = 0;
					}
					else
					{
						// The range runs past this chunk, so the skipped bytes are subtracted from
						// size. Setting location to 0 means the next chunk starts inside the
						// range.
						size -= read - (int)location;
						location = 0;
					}
				}
			}

			// A zero-length final block finishes the digest so that Hash can be read.
			hasher.TransformFinalBlock(buf, 0, 0);
			return ToHexString(hasher.Hash);
		}

        private static string HashString(string input, HashAlgorithm algo)
        {
            byte[] inputBytes = Encoding.UTF8.GetBytes(input);
            var hash = algo.ComputeHash(inputBytes);
            return ToHexString(hash);
        }

		/// <summary>
		/// Each byte becomes two uppercase hex digits, so a 32-byte SHA-256 digest gives 64
		/// characters.
		/// </summary>
		public static string ToHexString(byte[] hash)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < hash.Length; i++)
				sb.Append(hash[i].ToString("X2"));

			return sb.ToString();
		}
    }
}
