/*
 * Drives the Validate Approved Plans button and the Hash & QR button. Validation reads a chosen
 * list file and says, for each selected file, whether its name appears there. Hash & QR prints a
 * numbered SHA-256 line for each selected file. Dialog replies are given up front with
 * Signer.Answer, and every validation message starts with Title.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace ValnonixDigitalSigner.Tests
{
    /// <summary>The validation tool's jobs: the list of approved plans, and Hash &amp; QR.</summary>
    public class ValidationToolTests
    {
        /// <summary>
        /// Prefix shared by the validation dialogs; the refusal test keeps only the dialogs that
        /// start with it.
        /// </summary>
        private const string Title = "Validate with List of Approved plans: ";

        [Fact]
        public void Validation_says_per_selected_file_whether_the_list_of_approved_plans_names_it()
        {
            Signer.With(s =>
            {
                string list = s.File("approved.pdf", "List of approved plans: plan-a.pdf");
                s.Queue(s.File("plan-a.pdf", "a"), s.File("plan-b.pdf", "b"));
                s.Select(0, 1);
                // OK and the list path answer the file dialog that picks the list of approved
                // plans.
                Signer.Answer(DialogResult.OK, list);
                s.Click("tsPDFApproval");
                Assert.Equal(new[] { "plan-a.pdf : found in the list of approved plans", "plan-b.pdf : NOT found in the list of approved plans" }, s.Info.Lines.Take(2));
            });
        }

        [Fact]
        public void Validation_refuses_an_empty_Work_Area_no_or_over_ten_selected_files_and_a_cancelled_list()
        {
            Signer.With(s =>
            {
                // The refusals come in order: an empty Work Area, eleven files with none selected,
                // all eleven selected, and a cancelled list. The first two messages differ only by
                // a final full stop.
                s.Click("tsPDFApproval");
                s.Drop(Enumerable.Range(0, 11).Select(i => s.File("plan" + i + ".pdf", "p")).ToArray());
                s.Select();
                s.Click("tsPDFApproval");
                s.Select(Enumerable.Range(0, 11).ToArray());
                s.Click("tsPDFApproval");
                s.Select(0);
                Signer.Answer(DialogResult.OK, DialogResult.Cancel);
                s.Click("tsPDFApproval");
                Assert.Equal(new[] {
                    Title + "Generic Error(2): No files have been selected in the Work Area for validation with Approval Letter",
                    Title + "Generic Error(2): No files have been selected in the Work Area for validation with Approval Letter.",
                    Title + "Generic Error(2): More than 10 files have been selected in the Work Area for validation with Approval Letter. Please select 10 or less files for validation.",
                    Title + "No List of Approved plans selected. Validation cancelled." },
                    Signer.TakeDialogs().Where(d => d.StartsWith(Title)));
            });
        }

        private static string Sha256(string text)
        {
            // Lower-case hex of the SHA-256 of the text's ASCII bytes, the form the Information
            // Area lines use.
            return string.Concat(SHA256.Create().ComputeHash(Encoding.ASCII.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        [Fact]
        public void Hash_and_QR_gives_each_selected_file_its_SHA256_and_an_unreadable_file_its_own_error()
        {
            Signer.With(s =>
            {
                string a = s.File("a.txt", "alpha");
                s.Queue(a, s.File("b.txt", "beta"));
                s.Select(0, 1);
                s.Click("tsHashnQRGen");
                Assert.Equal(new[] { "[File 1] a.txt SHA-256: " + Sha256("alpha"), "[File 2] b.txt SHA-256: " + Sha256("beta") }, s.Info.Lines.Take(2));

                // With a.txt deleted and both files still selected, the first line reports the
                // unreadable path and the second file is still hashed.
                File.Delete(a);
                s.Click("tsHashnQRGen");
                Assert.StartsWith("[File 1] Unable to read " + a.Replace('/', '\\') + " for QR code generation", s.Info.Lines[0]);
                Assert.Equal("[File 2] b.txt SHA-256: " + Sha256("beta"), s.Info.Lines[1]);
            });
        }
    }
}
