using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using Valnonix.DigitalSigner.Properties;

namespace Valnonix.DigitalSigner
{
    /// <summary>
    /// Signs files into .ent packages and reads them back. A package is CMS SignedData holding the
    /// file's bytes, signed with the user's certificate, with the signing time and the original
    /// file name as signed attributes. Failures are reported as text with the markers the form
    /// matches, never thrown.
    /// </summary>
    public class DSCrypto
    {
        private const string SigningTimeOid = "1.2.840.113549.1.9.5";
        private const string DocumentNameOid = "1.3.6.1.4.1.311.88.2.1";

        /// <summary>
        /// Signs inputs[i] into outputs[i] with the user's certificate of the configured CA. Returns
        /// one line per file; a failed file's line carries "Sign Failed" after its path.
        /// </summary>
        public string Sign(string[] inputs, string[] outputs, int mode)
        {
            X509Certificate2 signerCert = null;
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            foreach (X509Certificate2 cert in store.Certificates.Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, false))
            {
                if (signerCert == null && cert.HasPrivateKey && CheckAuthorityKeyIdentifier(cert))
                {
                    signerCert = cert;
                }
            }
            store.Close();

            string result = "";
            for (int i = 0; i < inputs.Length; i++)
            {
                string line;
                try
                {
                    if (signerCert == null)
                    {
                        throw new CryptographicException("No signing certificate of the configured CA was found.");
                    }
                    SignedCms cms = new SignedCms(new ContentInfo(File.ReadAllBytes(inputs[i])), false);
                    CmsSigner signer = new CmsSigner(signerCert);
                    signer.IncludeOption = X509IncludeOption.EndCertOnly;
                    signer.SignedAttributes.Add(new Pkcs9SigningTime());
                    signer.SignedAttributes.Add(new Pkcs9DocumentName(Path.GetFileName(inputs[i])));
                    cms.ComputeSignature(signer);
                    File.WriteAllBytes(outputs[i], cms.Encode());
                    line = inputs[i] + " : Signed";
                }
                catch (Exception ex)
                {
                    line = inputs[i] + " : Sign Failed (" + ex.Message + ")";
                }
                Log("    [Sign] " + line);
                result += line + Environment.NewLine;
            }
            return result;
        }

        /// <summary>
        /// The signer DN, signing time and original file name of each package, a line each; a
        /// package that fails gives one line "path : marker".
        /// </summary>
        public string[] Verify(string[] files)
        {
            List<string> lines = new List<string>();
            foreach (string file in files)
            {
                lines.AddRange(Read(file, true, null).Split(new string[] { Environment.NewLine }, StringSplitOptions.None));
            }
            return lines.ToArray();
        }

        /// <summary>
        /// Writes each package's content into folder under its original name and returns one
        /// string per package: the signer text, or "path : marker". With verify 1 the signature
        /// is checked first; with 0 the content is unpacked without that check.
        /// </summary>
        public string[] ExtractToFolder(string[] files, string folder, int verify)
        {
            return Array.ConvertAll(files, file => Read(file, verify == 1, folder));
        }

        private string Read(string file, bool checkSignature, string folder)
        {
            SignedCms cms = new SignedCms();
            try
            {
                cms.Decode(File.ReadAllBytes(file));
            }
            catch (Exception)
            {
                return Fail(file, "ASN.1 Decoding Fail");
            }
            if (checkSignature)
            {
                try
                {
                    // Only the signature is checked: the chain is the CA check's business at
                    // signing time.
                    cms.CheckSignature(true);
                }
                catch (Exception)
                {
                    return Fail(file, "(V7Err) Verify Failed");
                }
            }
            SignerInfo signer = cms.SignerInfos.Count > 0 ? cms.SignerInfos[0] : null;
            if (signer == null || signer.Certificate == null)
            {
                return Fail(file, "Unable to retrieve DN");
            }
            string signingTime = null;
            string fileName = null;
            foreach (CryptographicAttributeObject attribute in signer.SignedAttributes)
            {
                if (attribute.Oid.Value == SigningTimeOid && attribute.Values.Count > 0)
                {
                    signingTime = new Pkcs9SigningTime(attribute.Values[0].RawData).SigningTime.ToLocalTime().ToString("dd MMM yyyy HH:mm:ss");
                }
                else if (attribute.Oid.Value == DocumentNameOid && attribute.Values.Count > 0)
                {
                    fileName = new Pkcs9DocumentName(attribute.Values[0].RawData).DocumentName;
                }
            }
            if (signingTime == null)
            {
                return Fail(file, "Unable to retrieve signing time");
            }
            if (string.IsNullOrEmpty(fileName))
            {
                return Fail(file, "Unable to retrieve original filename");
            }
            if (folder != null)
            {
                try
                {
                    File.WriteAllBytes(Path.Combine(folder, fileName), cms.ContentInfo.Content);
                }
                catch (Exception)
                {
                    return Fail(file, "(V3Err) ExtractToFolder Failed");
                }
            }
            return "Signer DN : " + signer.Certificate.Subject + Environment.NewLine
                + "Signing Time : " + signingTime + Environment.NewLine
                + "Original Filename : " + fileName;
        }

        private string Fail(string file, string marker)
        {
            Log("    [Read] " + file + " : " + marker);
            return file + " : " + marker;
        }

        /// <summary>
        /// True when the certificate's Authority Key Identifier is the Subject Key Identifier of a
        /// certificate in the current user's Root or intermediate store issued by the configured CA.
        /// </summary>
        public bool CheckAuthorityKeyIdentifier(X509Certificate2 cert)
        {
            X509Extension authorityKey = cert.Extensions["2.5.29.35"];
            if (authorityKey == null)
            {
                return false;
            }
            // SEQUENCE { [0] keyIdentifier OPTIONAL, ... }: the key id is the first element, tag 0x80.
            byte[] raw = authorityKey.RawData;
            int pos = raw[1] > 0x80 ? 2 + (raw[1] & 0x7f) : 2;
            if (raw.Length < pos + 2 || raw[pos] != 0x80)
            {
                return false;
            }
            string keyId = BitConverter.ToString(raw, pos + 2, raw[pos + 1]).Replace("-", "");

            foreach (StoreName storeName in new StoreName[] { StoreName.Root, StoreName.CertificateAuthority })
            {
                X509Store store = new X509Store(storeName, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                X509Certificate2Collection issuers = store.Certificates.Find(X509FindType.FindByIssuerDistinguishedName, Settings.Default.prodCA, false);
                store.Close();
                foreach (X509Certificate2 issuer in issuers)
                {
                    X509SubjectKeyIdentifierExtension subjectKey = issuer.Extensions["2.5.29.14"] as X509SubjectKeyIdentifierExtension;
                    if (subjectKey != null && string.Equals(subjectKey.SubjectKeyIdentifier, keyId, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Appends a time-stamped line to DigitalSigner.log in the logLocation folder that
        /// NConfig.ini in the System folder names. Never throws.
        /// </summary>
        public void Log(string message)
        {
            try
            {
                string folder = null;
                foreach (string line in File.ReadAllLines(Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\NConfig.ini"))
                {
                    if (line.StartsWith("logLocation"))
                    {
                        folder = line.Substring(line.IndexOf('=') + 1).Trim();
                    }
                }
                File.AppendAllText(Path.Combine(folder, "DigitalSigner.log"), "[" + DateTime.Now.ToString() + "] " + message + Environment.NewLine);
            }
            catch (Exception)
            {
            }
        }
    }
}
