/*
 * Application exception for the crypto role, built with no message, with a message, or with a
 * message wrapping another application exception.
 */
using System;
namespace Com.Telleno.CryptoRole
{
	/// <summary>
	/// CryptoException 
	/// </summary>
	public class CryptoException:ApplicationException
	{
		public CryptoException():base() {}
		public CryptoException(String message):base(message) {}
		public CryptoException(String message, ApplicationException exception):base(message, exception) {}
	}
}
