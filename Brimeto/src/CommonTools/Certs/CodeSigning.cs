/*
 * Installs certificates stored as manifest resources of this assembly into the current user's
 * certificate stores: intermediary certificates go to the CertificateAuthority store, publisher
 * certificates to the TrustedPublisher store. EnsureCodeCertificates walks each list of resource
 * names, turns every name into a certificate through GetEmbeddedCert and adds it to a store that
 * is opened read-write before its loop and closed after it.
 */
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;

namespace Brimeto.CommonTools.Certs
{
    public static class CodeSigning
    {
        /// <summary>
        /// This function makes sure all required public/private keys are installed.
        /// </summary>
        public static void EnsureCodeCertificates()
        {
            // Install intermediary certificates

            string[] certResourceIntermediary = new string[0];
            if (certResourceIntermediary.Length > 0)
            {
                X509Store storeIntermediary = new X509Store(StoreName.CertificateAuthority, StoreLocation.CurrentUser);
                storeIntermediary.Open(OpenFlags.ReadWrite);
                // Each certificate is tried on its own, and the empty catch skips one that fails
                // to load or add, so the remaining resources are still installed.
                foreach (var certResourceName in certResourceIntermediary)
                {
                    try
                    {
                        X509Certificate2 cert = GetEmbeddedCert(certResourceName);
                        storeIntermediary.Add(cert);
                    }
                    catch { }
                }
                storeIntermediary.Close();
            }



            // Install public key

            string[] certResource = new string[0];
            if (certResource.Length > 0)
            {
                X509Store store = new X509Store(StoreName.TrustedPublisher, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadWrite);
                // Unlike the intermediary loop, nothing is caught here, so a resource that fails
                // ends the method with that exception.
                foreach (var certResourceName in certResource)
                {
                    X509Certificate2 cert = GetEmbeddedCert(certResourceName);
                    store.Add(cert);
                }
                store.Close();
            }

        }

        public static X509Certificate2 GetEmbeddedCert(string certResource)
        {

            var executingAssembly = Assembly.GetExecutingAssembly();

            byte[] certData;
            using (MemoryStream ms = new MemoryStream())
            {
                // The full resource name is this prefix plus certResource, e.g. "x.cer" becomes
                // "Brimeto.CommonTools.Certs.x.cer".
                var resourceStream = executingAssembly.GetManifestResourceStream($"Brimeto.CommonTools.Certs.{certResource}");
                resourceStream.CopyTo(ms);
                // The whole resource is copied into memory so the certificate is built from one
                // complete byte array.
                certData = ms.ToArray();
            }
            return new X509Certificate2(certData);
        }
    }
}
