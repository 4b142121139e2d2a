/*
 * Test driver that sends one certificate enrollment through the RaCertManager API. It registers an
 * RA service by host and port, sets the account hash, and fills a UserInfo with the user fields,
 * the key mode, a KMC request value and a base64 certificate request. It then calls EnrollCert and
 * ignores the result.
 */
using Com.Telleno.Cert;
using Com.Telleno.Cvm;
using Com.Telleno.CryptoRole;
using Com.Telleno.Util;
using Com.Telleno.Raapi.Info;
using Com.Telleno.Raapi.Result;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Com.Telleno.Raapi.Implement
{
    /// <summary>
    /// The class is internal and its method is called by hand. Nothing in it checks or asserts the
    /// outcome.
    /// </summary>
    class testRaApi
    {
        public testRaApi() { }

        public void testEnroll()
        {
            // A new manager is used for each run, so the service and account settings below apply
            // only to this enrollment.
            RaCertManager m_RaCertManager = new RaCertManagerImpl();

            // The service endpoint must be added before EnrollCert is called.
            m_RaCertManager.AddRaService("203.0.113.10",8080);
            m_RaCertManager.SetAccountHash("telleno","RA");
            UserInfo userInfo = new UserInfo();
            userInfo.UserName = "ddd";
            userInfo.UserEmail = "test.user@mail.example";
            userInfo.CertReqChallenge = "<challenge-password>";
            // KeyMode and CertKmcReq2 are passed as plain strings exactly as the request expects
            // them.
            userInfo.KeyMode = "ENROLL";
            userInfo.CertKmcReq2 = "kmcReqVersion=20101209";

            // Base64 text of the certificate request, assigned to CertReqBuffer unchanged.
            string certReq = "MIIBUTCBvQIBATAUMRIwEAYDVQQDDAlsb2NhbGhvc3QwgZ8wDQYJKoZIhvcNAQEBBQADgY0AMIGJAoGBAO1wOpZ95KoBSYT0qfqbZIdKuu15GQHiQqLLnRi62fffS+GFc/jyNUhhd+2ggqsvMbW9rTKS8edNcn9R4tyaQn0X8wjFui0RE53hZVGVviOAY7dECn2zguMZ/P1KVnVsJFVZ+gAMxgiMvjOW9pVE0N8vVLjAj9zSRXP+JVmVWzr5AgMBAAGgADALBgkqhkiG9w0BAQUDgYEAKSJ4AWahOE+cZIETeBsItt6PSQ9q/qUGlcLJcxAFUZ3LPzh4U/HxT8GyIrLjail+kFaLen3GO2PldsF4RlZtXawP6iANIj/nXk5bnU+IzZaVR4f7Y9gcBOynfFZKsKkvhhDaxM8eiFThHwXfcNRjVx4hPDDzpcOpLqwB4/HaqQ4=";
            userInfo.CertReqBuffer = certReq;


            // The returned result, if any, is discarded, so failures show only through exceptions
            // or logs.
            m_RaCertManager.EnrollCert(userInfo);
        }
    }
}
