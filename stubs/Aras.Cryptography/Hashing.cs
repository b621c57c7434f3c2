// Stand-in for the maker's Aras.Cryptography library: hash algorithms and their builders.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using K4os.Hash.xxHash;

namespace Aras.Cryptography
{
	public interface IHashAlgorithm
	{
		byte[] ComputeHash(byte[] data);
	}

	public interface IHashAlgorithmBuilder
	{
		IHashAlgorithm Build();
	}

	internal sealed class FunctionHashAlgorithm : IHashAlgorithm
	{
		private readonly Func<byte[], byte[]> _hash;

		public FunctionHashAlgorithm(Func<byte[], byte[]> hash)
		{
			_hash = hash;
		}

		public byte[] ComputeHash(byte[] data)
		{
			return _hash(data);
		}
	}

	public class Sha256HashAlgorithmBuilder : IHashAlgorithmBuilder
	{
		public IHashAlgorithm Build()
		{
			return new FunctionHashAlgorithm(data => { using (var sha = SHA256.Create()) return sha.ComputeHash(data); });
		}
	}

	public class Md5HashAlgorithmBuilder : IHashAlgorithmBuilder
	{
		public IHashAlgorithm Build()
		{
			return new FunctionHashAlgorithm(data => { using (var md5 = MD5.Create()) return md5.ComputeHash(data); });
		}
	}

	/// <summary>xxHash32; the bytes are those of the 32-bit value in the platform's byte order.</summary>
	public class XxHash32AlgorithmBuilder : IHashAlgorithmBuilder
	{
		public IHashAlgorithm Build()
		{
			return new FunctionHashAlgorithm(data => BitConverter.GetBytes(XXH32.DigestOf(data, 0, data.Length)));
		}
	}

	/// <summary>xxHash64; the bytes are those of the 64-bit value in the platform's byte order.</summary>
	public class XxHash64AlgorithmBuilder : IHashAlgorithmBuilder
	{
		public IHashAlgorithm Build()
		{
			return new FunctionHashAlgorithm(data => BitConverter.GetBytes(XXH64.DigestOf(data, 0, data.Length)));
		}
	}

	public static class HashAlgorithmExtensions
	{
		public static byte[] ComputeHash(this IHashAlgorithm algorithm, string text, Encoding encoding)
		{
			return algorithm.ComputeHash(encoding.GetBytes(text ?? ""));
		}
	}

	/// <summary>A hash that gives hex text.</summary>
	public sealed class HexHasher
	{
		private readonly IHashAlgorithmBuilder _builder;

		internal HexHasher(IHashAlgorithmBuilder builder)
		{
			_builder = builder;
		}

		public string ComputeHash(string text, Encoding encoding, bool upperCase)
		{
			var hex = BitConverter.ToString(_builder.Build().ComputeHash(text, encoding)).Replace("-", "");
			return upperCase ? hex : hex.ToLowerInvariant();
		}
	}

	public static class Hashes
	{
		public static readonly HexHasher Md5 = new HexHasher(new Md5HashAlgorithmBuilder());
		public static readonly HexHasher Sha256 = new HexHasher(new Sha256HashAlgorithmBuilder());
	}

	/// <summary>The running state of a progressive MD5, kept between parts of an upload (in memory).</summary>
	public sealed class HasherContext
	{
		internal readonly MD5 Md5 = MD5.Create();
	}

	/// <summary>MD5 fed in parts: Update with each part, Final for the hash; the context carries the state over.</summary>
	public class ProgressiveMD5Algorithm : HashAlgorithm
	{
		public ProgressiveMD5Algorithm() : this(null)
		{
		}

		public ProgressiveMD5Algorithm(HasherContext context)
		{
			Context = context ?? new HasherContext();
			HashSizeValue = 128;
		}

		public HasherContext Context { get; private set; }

		public void Update(byte[] data, long offset, long count)
		{
			Context.Md5.TransformBlock(data, (int)offset, (int)count, null, 0);
		}

		public byte[] Final()
		{
			Context.Md5.TransformFinalBlock(new byte[0], 0, 0);
			var hash = Context.Md5.Hash;
			Context = new HasherContext();
			return hash;
		}

		public override void Initialize()
		{
			Context = new HasherContext();
		}

		protected override void HashCore(byte[] array, int ibStart, int cbSize)
		{
			Update(array, ibStart, cbSize);
		}

		protected override byte[] HashFinal()
		{
			return Final();
		}
	}

	public static class SecureGuid
	{
		public static Guid NewGuid()
		{
			var bytes = new byte[16];
			using (var rng = RandomNumberGenerator.Create())
				rng.GetBytes(bytes);
			bytes[7] = (byte)((bytes[7] & 0x0F) | 0x40);
			bytes[8] = (byte)((bytes[8] & 0x3F) | 0x80);
			return new Guid(bytes);
		}
	}

	/// <summary>
	/// Checks SHA-1 RSA signatures against the public key in RSAPublicKey.xml (RSA key XML) beside the
	/// application; without that file no signature is accepted.
	/// </summary>
	public static class RSACryptoAlgorithm
	{
		public static bool VerifyDataSHA1(byte[] signature, byte[] data)
		{
			var keyFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RSAPublicKey.xml");
			if (!File.Exists(keyFile))
				return false;
			using (var rsa = new RSACryptoServiceProvider())
			{
				rsa.FromXmlString(File.ReadAllText(keyFile));
				return rsa.VerifyData(data, CryptoConfig.MapNameToOID("SHA1"), signature);
			}
		}
	}
}
