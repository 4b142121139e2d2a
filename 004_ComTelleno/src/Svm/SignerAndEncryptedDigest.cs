/*
 * Pairs a signer's certificate with the encrypted digest produced by that signer.
 */
using SX = System.Security.Cryptography.X509Certificates;

namespace Com.Telleno.Svm {
	/// <summary>
	/// 保存签名者证书和加密摘要的对象
	/// </summary>
	public class SignerAndEncryptedDigest {
		private SX.X509Certificate signer;
		private byte[] encryptedDigest;

		public SX.X509Certificate Signer {
			get { return signer; }
			set { signer = value; }
		}

		public byte[] EncryptedDigest {
			get { return encryptedDigest; }
			set { encryptedDigest = value; }
		}
	}
}
