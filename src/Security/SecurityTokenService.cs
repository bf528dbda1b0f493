/*
 * Certificate work for the sign-in: loads the app's key pair from its embedded resource and
 * decrypts the token that the company sign-in encrypted with its public key (RSA OAEP SHA-1).
 */
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace MobileTime_vNext.Security
{
    public static class SecurityTokenService
    {
        public static X509Certificate2 GetCertificate(string name)
        {
            using (var resource = typeof(SecurityTokenService).GetTypeInfo().Assembly.GetManifestResourceStream(name))
            using (var buffer = new MemoryStream())
            {
                resource.CopyTo(buffer);
                return X509CertificateLoader.LoadPkcs12(buffer.ToArray(), null);
            }
        }

        public static byte[] DecryptDataOaepSha1(X509Certificate2 cert, byte[] data)
        {
            using (RSA rsa = cert.GetRSAPrivateKey())
            {
                return rsa.Decrypt(data, RSAEncryptionPadding.OaepSHA1);
            }
        }
    }
}
