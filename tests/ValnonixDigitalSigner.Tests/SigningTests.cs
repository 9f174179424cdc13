/*
 * Drives the signer's main form through Signer.With, pressing toolbar buttons and menu items by
 * name. It checks the Information Area text and colour, the signed-files list, and the dialogs
 * that Signer.TakeDialogs returns in order; a few tests call DSCrypto directly instead.
 * Settings.Default.folderMode picks where output goes: mode 2 writes beside the files, into an ent
 * subfolder when signing and an _ent subfolder when extracting, mode 3 writes into
 * outputFolderPath, and mode 1 asks for a folder. Settings.Default is shared static state, so each
 * test sets the mode it needs before the click that uses it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Valnonix.DigitalSigner;
using Valnonix.DigitalSigner.Properties;
using Xunit;

namespace ValnonixDigitalSigner.Tests
{
    /// <summary>Sign, verify, extract and view, with the test CA and user certificate installed.</summary>
    public class SigningTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so the CA and the user certificate are
        /// installed again before each one. This undoes any Pki.RemoveCa from an earlier test.
        /// </summary>
        public SigningTests()
        {
            Pki.Install();
        }

        [Fact]
        public void Sign_in_mode_2_writes_an_ent_file_beside_each_file_and_asks_before_overwriting()
        {
            Settings.Default.folderMode = 2;
            Signer.With(s =>
            {
                s.Queue(s.File("a.txt", "alpha"), s.File("b.txt", "beta"));
                s.Click("tsSign");
                // Signer.Names gives file names only; the files themselves are in the ent
                // subfolder, as the Verify path on the next line shows.
                Assert.Equal(new[] { "a.txt.ent", "b.txt.ent" }, Signer.Names(s.SignedFiles));
                // Verify returns one line per detail, and index 2 is the original file name
                // recorded in the signature.
                Assert.Equal("Original Filename : b.txt", s.Form.crypto.Verify(new[] { Path.Combine(s.Dir, "ent", "b.txt.ent") })[2]);
                // A successful signing still leaves the Information Area red, showing the network
                // drive warning.
                Assert.Equal(Color.Red, s.Info.ForeColor);
                Assert.Contains("Do not sign over the network drive.", s.Info.Text);
                // The first signing starts the key store check, which ends so on Mono.
                s.Idle();
                Assert.Equal("No Token Detected.", s.Status);

                // The replies are used in order: Yes overwrites a.txt.ent and No keeps b.txt.ent.
                // Only one new row joins the two from the first signing, giving 3.
                Signer.Answer(DialogResult.Yes, DialogResult.No);
                s.Click("tsSign");
                // The message path joins s.Dir to ent with a forward slash, and ent to the file
                // name with a backslash.
                Assert.Equal(new[] { "a", "b" }.Select(n => "Sign: " + s.Dir + "/ent\\" + n + ".txt.ent already exists. Would you like to overwrite the file ?"), Signer.TakeDialogs());
                Assert.Equal(3, s.SignedFiles.Items.Count);
            }, Pki.UserPfx);
        }

        [Fact]
        public void Sign_menu_uses_the_custom_folder_in_mode_3_and_a_cancelled_folder_in_mode_1_signs_nothing()
        {
            Signer.With(s =>
            {
                // Nothing is queued yet, so the click is refused before the folder mode matters.
                s.Click("tsSign");
                Assert.Equal(new[] { "Sign: No files have been selected in the Work Area for signing." }, Signer.TakeDialogs());

                string custom = Path.Combine(Temp.Folder(), "signed");
                Settings.Default.folderMode = 3;
                Settings.Default.outputFolderPath = custom;
                s.Queue(s.File("a.txt", "alpha"));
                // The menu item signs just as the toolbar button does and follows mode 3.
                s.Click("signFileToolStripMenuItem");
                Assert.True(File.Exists(Path.Combine(custom, "a.txt.ent")));
                s.Idle();

                Settings.Default.folderMode = 1;
                // Cancelling the folder browser signs nothing, so the signed list keeps only the
                // file signed in mode 3.
                Signer.Answer(DialogResult.Cancel);
                s.Click("tsSign");
                Assert.Equal(new[] { "Browse For Folder: Browse and select a destination folder for the signed file(s)." }, Signer.TakeDialogs());
                Assert.Single(s.SignedFiles.Items);
            });
        }

        [Fact]
        public void Verify_shows_the_signer_and_marks_damaged_or_unsigned_files()
        {
            Signer.With(s =>
            {
                // Three files: a good signed file, a copy of it with a changed byte, and a plain
                // file that only carries the .ent extension. Each one gets its own message.
                string signed = s.Signed("a.txt", "original content");
                string tampered = Signer.Tamper(signed);
                string plain = s.File("plain.ent", "not signed");
                s.Queue(signed, tampered, plain);

                s.Select(0);
                s.Click("tsVerify");
                Assert.Equal("Signer DN : CN=Test User, OU=Signers, O=Valnonix, C=SG", s.Info.Lines[0]);
                Assert.Equal("Original Filename : a.txt", s.Info.Lines[2]);
                Assert.Equal(Color.Black, s.Info.ForeColor);
                s.Select(1);
                s.Click("tsVerify");
                // Paths in messages are shown with backslashes, so the expected text converts the
                // test's forward slashes.
                Assert.Equal("This File is <Corrupted> :" + tampered.Replace('/', '\\'), s.Info.Text);
                Assert.Equal(Color.Red, s.Info.ForeColor);
                s.Select(2);
                s.Click("tsVerify");
                // An unsigned file gets a different message from a damaged signed one, with the
                // path first.
                Assert.Equal(plain.Replace('/', '\\') + " : File is either <corrupted> or not a valid signed file", s.Info.Text);
                s.Select(0);
                // View Signature fills the Information Area with the same details as Verify.
                s.Click("viewSigToolStripMenuItem");
                Assert.Equal("Original Filename : a.txt", s.Info.Lines[2]);

                // Verify refuses two selected files and View Signature refuses none; both messages
                // are collected in that order.
                s.Select(0, 1);
                s.Click("tsVerify");
                s.Select();
                s.Click("viewSigToolStripMenuItem");
                Assert.Equal(new[] { "Verify: More than one file has been selected in the Work Area for verification.",
                    "Verify Signature: No files have been selected in the Work Area for verification." }, Signer.TakeDialogs());
            });
        }

        [Fact]
        public void Extract_restores_the_original_files_and_counts_the_corrupted_ones()
        {
            Settings.Default.folderMode = 2;
            Signer.With(s =>
            {
                s.Queue(s.Signed("a.txt", "alpha"), s.Signed("b.txt", "beta"));
                s.Click("tsExtract");
                // In mode 2 the extracted originals land in an _ent subfolder beside the signed
                // files, under their original names.
                Assert.Equal("alpha", File.ReadAllText(Path.Combine(s.Dir, "_ent", "a.txt")));
                Assert.Equal("beta", File.ReadAllText(Path.Combine(s.Dir, "_ent", "b.txt")));
                Assert.Equal(new[] { "a.txt", "b.txt" }, Signer.Names(s.SignedFiles));

                string custom = Temp.Folder();
                Settings.Default.folderMode = 3;
                Settings.Default.outputFolderPath = custom;
                // The two signed files stay queued, so this extraction handles three files and
                // only the plain one fails: 1 out of 3.
                string plain = s.File("plain.ent", "not signed");
                s.Queue(plain);
                s.Click("extractToolStripMenuItem");
                Assert.Equal("beta", File.ReadAllText(Path.Combine(custom, "b.txt")));
                Assert.Equal("All files extracted :  1 out of 3 File(s) corrupted", s.Info.Lines[2]);
                Assert.Contains(plain.Replace('/', '\\') + " : File is either corrupted or not a valid signed file", s.Info.Lines);
                // A corrupted file among the extracted ones leaves the Information Area black,
                // unlike a failed verification.
                Assert.Equal(Color.Black, s.Info.ForeColor);
            });
        }

        [Fact]
        public void View_unpacks_a_signed_file_before_opening_and_starts_any_other_file_as_it_is_and_needs_a_selection()
        {
            Signer.With(s =>
            {
                string started = Path.Combine(s.Dir, "started");
                // A shell script that creates the started file. It is made executable so that View
                // can launch it.
                string program = s.File("open.sh", "#!/bin/sh\ntouch '" + started + "'\n");
                Pki.Run("chmod", "+x \"" + program + "\"");
                // Nothing is selected yet, so View File is refused.
                s.Click("viewFileToolStripMenuItem");
                Assert.Equal(new[] { "View File: No files have been selected in the Work Area for viewing." }, Signer.TakeDialogs());
                s.Queue(s.Signed("a.txt", "alpha"), program);

                s.Select(0);
                s.Click("tsViewDocument");
                // The signed file's details are shown, proving it was unpacked before the open was
                // tried.
                Assert.Contains("Original Filename : a.txt", s.Info.Text);
                // Mono opens no document through the shell.
                Assert.Equal(new[] { "View File: Unable to view selected document." }, Signer.TakeDialogs());

                s.Select(1);
                s.Click("viewFileToolStripMenuItem");
                // A file that is not signed is started as it is; the marker file appearing shows
                // that the script ran.
                s.WaitUntil(() => File.Exists(started));
            });
        }

        [Fact]
        public void Signing_logs_into_the_folder_that_NConfig_ini_names()
        {
            string ini = Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\NConfig.ini";
            // Any NConfig.ini already in place is kept, then put back in the finally block or
            // deleted if there was none. This way later tests see the system folder as it was.
            string kept = File.Exists(ini) ? File.ReadAllText(ini) : null;
            string logs = Temp.Folder();
            Settings.Default.folderMode = 2;
            try
            {
                // Only logLocation and rollover are given, and the signer's log must follow
                // logLocation into the temporary folder.
                File.WriteAllText(ini, "logLocation = " + logs + "\r\nrollover = 10\r\n");
                Signer.With(s =>
                {
                    string file = s.File("a.txt", "alpha");
                    s.Queue(file);
                    s.Click("tsSign");
                    // Each log entry ends its first part with a bracket, then has four spaces, the
                    // action in brackets, the path with backslashes and the result.
                    Assert.Contains("] " + "    [Sign] " + file.Replace('/', '\\') + " : Signed", File.ReadAllText(Path.Combine(logs, "DigitalSigner.log")));
                });
            }
            finally
            {
                if (kept == null)
                {
                    File.Delete(ini);
                }
                else
                {
                    File.WriteAllText(ini, kept);
                }
            }
        }

        [Fact]
        public void Only_a_certificate_of_the_configured_CA_in_the_user_stores_signs()
        {
            DSCrypto crypto = new DSCrypto();
            X509Certificate2 user = new X509Certificate2(Path.Combine(Pki.Dir, "user.cer"));
            // user.cer is issued by the installed CA and other.cer is not, so only the first
            // passes the check.
            Assert.True(crypto.CheckAuthorityKeyIdentifier(user));
            Assert.False(crypto.CheckAuthorityKeyIdentifier(new X509Certificate2(Path.Combine(Pki.Dir, "other.cer"))));

            // With the CA removed, even the user's certificate fails the check.
            Pki.RemoveCa();
            Assert.False(crypto.CheckAuthorityKeyIdentifier(user));
            string file = Path.Combine(Temp.Folder(), "a.txt");
            File.WriteAllText(file, "alpha");
            // Signing then fails for the file, the returned message starts with its path, and no
            // .ent file is written.
            Assert.StartsWith(file + " : Sign Failed", crypto.Sign(new[] { file }, new[] { file + ".ent" }, 1));
            Assert.False(File.Exists(file + ".ent"));
        }

        [Fact]
        public void The_signature_check_fails_on_one_changed_byte_and_extraction_without_it_unpacks()
        {
            DSCrypto crypto = new DSCrypto();
            string folder = Temp.Folder();
            string file = Path.Combine(folder, "a.txt");
            File.WriteAllText(file, "original content");
            // Signer.Tamper returns the path of the damaged file, which the expected messages use.
            crypto.Sign(new[] { file }, new[] { file + ".ent" }, 1);
            string tampered = Signer.Tamper(file + ".ent");

            // With 1 as the last argument, extraction checks the signature first and gives the
            // same failure as Verify.
            Assert.Equal(new[] { tampered + " : (V7Err) Verify Failed" }, crypto.Verify(new[] { tampered }));
            Assert.Equal(new[] { tampered + " : (V7Err) Verify Failed" }, crypto.ExtractToFolder(new[] { tampered }, folder, 1));
            // The original is deleted so that the file read below can only come from the
            // extraction.
            File.Delete(file);
            // With 0 the extraction goes ahead without the check and returns the signature
            // details, signer DN first.
            Assert.StartsWith("Signer DN : ", crypto.ExtractToFolder(new[] { tampered }, folder, 0)[0]);
            // The expected text differs from the signed text in the case of one letter, so the
            // changed byte is carried into the extracted file.
            Assert.Equal("original Content", File.ReadAllText(file));
        }
    }
}
