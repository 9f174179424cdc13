// Stand-in for the eToken PKCS#11 wrapper of the hardware token's driver, a device that is not
// rebuilt here. The driver counts as installed when ETOKEN_DIR names an existing folder; each
// *.pfx file in it is one inserted token holding the user's certificate and key, and its password
// is the token PIN. ETOKEN_PIN is the PIN typed at the driver's own prompt. Only the members that
// the signer calls are here.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace eToken
{
    public class PKCS11
    {
        public const int CKF_RW_SESSION = 0x2;
        public const int CKF_SERIAL_SESSION = 0x4;

        public enum CK_SESSION { CKF_RW_SESSION = 0x2, CKF_SERIAL_SESSION = 0x4 }
        public enum CK_ATTRIBUTE { CKA_CLASS = 0x0, CKA_TOKEN = 0x1, CKA_VALUE = 0x11, CKA_CERTIFICATE_CATEGORY = 0x87 }
        public enum CK_OBJECT_CLASS { CKO_CERTIFICATE = 0x1 }
        public enum CK_CERTIFICATE_TYPE { CKC_X_509 = 0x0 }

        private static string tokenFolder;

        /// <summary>Throws as a missing driver library would when ETOKEN_DIR names no folder.</summary>
        public static void Initialize(string library)
        {
            tokenFolder = Environment.GetEnvironmentVariable("ETOKEN_DIR");
            if (string.IsNullOrEmpty(tokenFolder) || !Directory.Exists(tokenFolder))
            {
                throw new DllNotFoundException(library);
            }
        }

        /// <summary>One slot for each inserted token, in file name order.</summary>
        public static Slot[] GetSlotList(bool tokenPresent)
        {
            string[] tokens = Directory.GetFiles(tokenFolder, "*.pfx");
            Array.Sort(tokens);
            return Array.ConvertAll(tokens, token => new Slot(token));
        }

        public static Session OpenSession(Slot slot, CK_SESSION flags)
        {
            return new Session(slot);
        }

        public class Slot
        {
            internal readonly string Token;

            internal Slot(string token)
            {
                Token = token;
            }
        }

        public class Session
        {
            private readonly Slot slot;
            private string pin;

            internal Session(Slot slot)
            {
                this.slot = slot;
            }

            /// <summary>
            /// A null PIN stands for the driver's own prompt, answered with ETOKEN_PIN. Returns 0
            /// when the token opens with the PIN, 6 for a wrong PIN and 80 when none was typed.
            /// </summary>
            public int Login(int userType, string pin)
            {
                pin = pin ?? Environment.GetEnvironmentVariable("ETOKEN_PIN");
                if (string.IsNullOrEmpty(pin))
                {
                    return 80;
                }
                try
                {
                    new X509Certificate2(slot.Token, pin).Reset();
                }
                catch (CryptographicException)
                {
                    return 6;
                }
                this.pin = pin;
                return 0;
            }

            public void Logout()
            {
                pin = null;
            }

            /// <summary>
            /// The token's certificate objects, which a token shows without a login. The token file
            /// opens with the session's PIN, else the one set for the prompt; the template is not
            /// read, as certificates are the only objects the stand-in holds.
            /// </summary>
            public Object[] FindObjects(Attribute[] template)
            {
                X509Certificate2Collection certificates = new X509Certificate2Collection();
                try
                {
                    certificates.Import(slot.Token, pin ?? Environment.GetEnvironmentVariable("ETOKEN_PIN"), X509KeyStorageFlags.DefaultKeySet);
                }
                catch (CryptographicException)
                {
                }
                Object[] objects = new Object[certificates.Count];
                for (int i = 0; i < objects.Length; i++)
                {
                    objects[i] = new Object(certificates[i].RawData);
                }
                return objects;
            }
        }

        public class Object
        {
            private readonly byte[] value;

            internal Object(byte[] value)
            {
                this.value = value;
            }

            /// <summary>CKA_VALUE is the certificate's DER encoding.</summary>
            public object Get(Session session, CK_ATTRIBUTE type)
            {
                return type == CK_ATTRIBUTE.CKA_VALUE ? value : null;
            }
        }

        public class Attribute
        {
            public readonly CK_ATTRIBUTE Type;
            public readonly object Value;

            public Attribute(CK_ATTRIBUTE type, object value)
            {
                Type = type;
                Value = value;
            }
        }
    }
}
