/*
 * Copies InstallCerts.exe and the CA certificate files into a fresh temporary folder, runs it
 * under mono from that folder, and checks what it leaves behind. A successful run writes
 * NConfig.ini in the system folder, an install.log line and the log folder under common
 * application data, and puts none of the copied certificates into the machine root store. A run
 * that cannot find one certificate file prints the error and the key prompt, and writes no
 * NConfig.ini. Both tests delete NConfig.ini first, so what they read comes only from this run.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Valnonix.DigitalSigner;
using Xunit;

namespace ValnonixDigitalSigner.Tests
{
    /// <summary>InstallCerts run as its users run it: from the exe's folder, as root.</summary>
    public class InstallCertsTests
    {
        /// <summary>
        /// A backslash joins the system folder and the file name; SigningTests builds the same path
        /// when it points the signer's log elsewhere.
        /// </summary>
        private static readonly string Ini = Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\NConfig.ini";

        /// <summary>The exe in a folder of its own, with the logs folder and the stand-in CA certificates.</summary>
        private static string Layout()
        {
            string folder = Temp.Folder();
            File.Copy(Path.Combine(AppContext.BaseDirectory, "InstallCerts.exe"), Path.Combine(folder, "InstallCerts.exe"));
            Directory.CreateDirectory(Path.Combine(folder, "logs"));
            string repo = AppContext.BaseDirectory;
            // Walks up from the build output one parent at a time until a folder holding stubs
            // appears. The trailing slash is trimmed first so that GetDirectoryName returns the
            // parent and not the same folder.
            while (!Directory.Exists(Path.Combine(repo, "stubs")))
            {
                repo = Path.GetDirectoryName(repo.TrimEnd('/'));
            }
            // The exe looks for the certificate files in a subfolder beside itself, as the path in
            // the second test's failure message shows, so they are copied next to the copied exe.
            Directory.CreateDirectory(Path.Combine(folder, "Valnonix CA"));
            foreach (string certificate in Directory.GetFiles(Path.Combine(repo, "stubs", "Valnonix CA")))
            {
                File.Copy(certificate, Path.Combine(folder, "Valnonix CA", Path.GetFileName(certificate)));
            }
            return folder;
        }

        [Fact]
        public void Install_writes_the_log_NConfig_ini_and_the_log_folder_and_skips_the_stand_in_certificates()
        {
            string folder = Layout();
            File.Delete(Ini);
            string output = Pki.Run("mono", "InstallCerts.exe", folder);
            // The key prompt follows a failure, as the second test shows, so a clean run must not
            // print it.
            Assert.DoesNotContain("Press any key...", output);

            string common = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // The log location sits under common application data, and V3JavaPath is the exe's
            // folder with a trailing backslash. The four lines must match in this order.
            Assert.Equal(new[] { "logLocation = " + common + @"\Valnonix Digital Signer\NDSlogs", "rollover = 10", "V3JavaPath = " + folder + @"\", "timeout = 1" }, File.ReadAllLines(Ini));
            Assert.Contains("Installed NConfig.ini to System32 folder...", File.ReadAllText(Path.Combine(folder, "logs", "install.log")));
            X509Store root = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
            root.Open(OpenFlags.ReadOnly);
            // The certificate files are copied beside the exe, yet none of them reaches the
            // machine root store.
            Assert.DoesNotContain(root.Certificates.Cast<X509Certificate2>(), c => c.Subject.Contains("Valnonix"));

            // The signer's log then lands in the folder that the install made.
            string line = Guid.NewGuid().ToString();
            // A fresh GUID makes the line unique, so finding it proves that this call wrote it and
            // not an earlier run.
            new DSCrypto().Log(line);
            Assert.Contains(line, File.ReadAllText(Path.Combine(common, "Valnonix Digital Signer", "NDSlogs", "DigitalSigner.log")));
        }

        [Fact]
        public void A_missing_certificate_stops_the_install_with_its_message()
        {
            File.Delete(Ini);
            string folder = Layout();
            File.Delete(Path.Combine(folder, "Valnonix CA", "Valnonix CA 3.cer"));
            string output = Pki.Run("mono", "InstallCerts.exe", folder);
            // The message joins the folder and the file name with forward slashes, and the prompt
            // follows on the next line.
            Assert.Contains("Could not find file \"" + folder + "/Valnonix CA/Valnonix CA 3.cer\"\nPress any key...", output);
            // The install stops before NConfig.ini is written.
            Assert.False(File.Exists(Ini));
        }
    }
}
