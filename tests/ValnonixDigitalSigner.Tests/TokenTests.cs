/*
 * Starts the form with no token, with no driver, and with one or two token files passed to
 * Signer.With. It checks the status line, which buttons are enabled or visible, and the dialogs.
 * Login reads the PIN from the ETOKEN_PIN environment variable, which is process-wide, so each
 * test that logs in sets it first. Private methods such as formatDN, getPrivKeyExpiry and
 * eespExtract_Priv_keys are called by name through s.Call, and KeyUsagePeriod builds the extension
 * text that getPrivKeyExpiry parses.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace ValnonixDigitalSigner.Tests
{
    /// <summary>Start, the token scan, View Token Details and the user-detail rules.</summary>
    public class TokenTests
    {
        [Fact]
        public void Start_shows_title_toolbar_and_scans_for_tokens()
        {
            Signer.With(s =>
            {
                Assert.Equal("Valnonix Digital Signer ver 1.0.0.0", s.Form.Text);
                // A doubled ampersand is how a ToolStrip item's text shows one literal ampersand.
                Assert.Equal(new[] { "Refresh", "Sign", "Extract", "Verify", "View", "Validate Approved Plans", "Hash && QR", "Remove", "Clear", "Preferences", "Help", "About", "Exit" },
                    s.Get<ToolStrip>("toolStrip3").Items.Cast<ToolStripItem>().Select(i => i.Text));
                Assert.Equal("No Token Detected.", s.Status);
                // With no token, token details are disabled and the Sign button is hidden.
                Assert.False(s.Get<Button>("btnViewTokenDetails").Enabled);
                Assert.False(s.Get<ToolStripButton>("tsSign").Visible);

                // The button is disabled, so its handler is called by name to reach the message.
                s.Call("btnViewTokenDetails_Click", null, EventArgs.Empty);
                Assert.Equal(new[] { "View Token Details: Unable to detect token. There may not be any tokens available." }, Signer.TakeDialogs());

                // A device change rescans.
                Message change = Message.Create(s.Form.Handle, 0x0219, (IntPtr)0x0007, IntPtr.Zero);
                s.Call("WndProc", change);
                // The status passes through the scanning text and returns to the no-token text
                // once the rescan ends.
                s.WaitUntil(() => s.Status == "Scanning for tokens...");
                s.WaitUntil(() => s.Status == "No Token Detected.");
            });
        }

        [Fact]
        public void Start_without_driver_warns_and_refuses_to_sign()
        {
            // Without a driver the error shows at start-up, and the status line keeps the install
            // message, which Sign then repeats.
            Signer.WithDriver(null, s =>
            {
                Assert.Equal(new[] { "Error: Please install SAC token driver" }, Signer.TakeDialogs());
                Assert.Equal("Please install token drivers before attempting to sign documents or access token information.", s.Status);
                s.Queue(s.File("a.txt", "a"));
                s.Click("tsSign");
                Assert.Equal(new[] { "Sign: Please install token drivers before attempting to sign documents or access token information." }, Signer.TakeDialogs());
            });
        }

        [Fact]
        public void One_token_enables_details_and_two_are_refused()
        {
            Signer.With(s =>
            {
                // A single token file gives the present status and enables token details and the
                // Sign menu item.
                Assert.Equal("Token present", s.Status);
                Assert.True(s.Get<Button>("btnViewTokenDetails").Enabled);
                Assert.True(s.Get<ToolStripMenuItem>("signFileToolStripMenuItem").Enabled);
            }, Pki.UserPfx);
            // Passing the same token file twice makes two tokens. The status, the disabled details
            // button and a dialog all refuse them.
            Signer.With(s =>
            {
                Assert.Equal("More than one token has been detected. Please remove all tokens except user token.", s.Status);
                Assert.False(s.Get<Button>("btnViewTokenDetails").Enabled);
                Assert.Equal(new[] { "User Information: Please remove all tokens except user token." }, Signer.TakeDialogs());
            }, Pki.UserPfx, Pki.UserPfx);
        }

        [Fact]
        public void Login_codes_give_their_messages_and_a_login_shows_the_user()
        {
            // The CA is removed first, so after a good login the background key store read ends
            // with the install-CA dialog.
            Pki.RemoveCa();
            Signer.With(s =>
            {
                Button details = s.Get<Button>("btnViewTokenDetails");
                // No PIN counts as a cancelled login and 0000 as a wrong one; neither shows the
                // Sign button.
                Environment.SetEnvironmentVariable("ETOKEN_PIN", null);
                details.PerformClick();
                Environment.SetEnvironmentVariable("ETOKEN_PIN", "0000");
                details.PerformClick();
                Assert.Equal(new[] { "View Token Details: Login has been cancelled by user.",
                    "View Token Details: User has entered an incorrect password. Please note that entering an incorrect pin too many times will lock the token." }, Signer.TakeDialogs());
                Assert.False(s.Get<ToolStripButton>("tsSign").Visible);

                // The right PIN shows the Sign button and groupBox4.
                Environment.SetEnvironmentVariable("ETOKEN_PIN", Pki.Pin);
                details.PerformClick();
                Assert.True(s.Get<ToolStripButton>("tsSign").Visible);
                Assert.True(s.Get<GroupBox>("groupBox4").Visible);
                // keyStoreWorker reads the user's certificate, which needs the CA installed.
                s.WaitUntil(() => Signer.Dialogs.Count == 2);
                Assert.Equal(new[] { "View Token Details: User has logged in successfully.",
                    "User Information: Please install Valnonix CA Certificate before signing !" }, Signer.TakeDialogs());
            }, Pki.UserPfx);
        }

        [Fact]
        public void Key_store_check_with_the_CA_counts_no_hardware_token_on_Mono()
        {
            // Unlike the login test, the CA is installed here, so no install-CA dialog follows the
            // login. The check ends with the no-token status and NA as the logged-in user.
            Pki.Install();
            Environment.SetEnvironmentVariable("ETOKEN_PIN", Pki.Pin);
            Signer.With(s =>
            {
                s.Get<Button>("btnViewTokenDetails").PerformClick();
                // Waits until the worker has stopped and the status has settled before reading the
                // dialogs.
                s.WaitUntil(() => !s.Get<System.ComponentModel.BackgroundWorker>("keyStoreWorker").IsBusy && s.Status == "No Token Detected.");
                Assert.Equal(new[] { "View Token Details: User has logged in successfully." }, Signer.TakeDialogs());
                Assert.Equal("NA", s.Get<TextBox>("txtLoggedInUser").Text);
            }, Pki.UserPfx);
        }

        [Fact]
        public void FormatDN_puts_the_serial_number_first_wherever_it_stands_and_leaves_out_a_missing_attribute()
        {
            Signer.With(s =>
            {
                // The serial number comes first, its name written as serialNumber and joined to CN
                // by a plus. This holds whether it stood first or second in the same RDN or in an
                // RDN of its own.
                const string expected = "serialNumber=S1234567A + CN=Test User, OU=Signers, O=Valnonix, C=SG";
                Assert.Equal(expected, s.Call("formatDN", "SERIALNUMBER=S1234567A + CN=Test User, OU=Signers, O=Valnonix, C=SG"));
                Assert.Equal(expected, s.Call("formatDN", "CN=Test User + SERIALNUMBER=S1234567A, OU=Signers, O=Valnonix, C=SG"));
                Assert.Equal(expected, s.Call("formatDN", "SERIALNUMBER=S1234567A, CN=Test User, OU=Signers, O=Valnonix, C=SG"));
                // Without OU, the output leaves that part out and has no empty one.
                Assert.Equal("serialNumber=S1234567A + CN=Test User, O=Valnonix, C=SG", s.Call("formatDN", "SERIALNUMBER=S1234567A + CN=Test User, O=Valnonix, C=SG"));
            });
        }

        /// <summary>The 2.5.29.16 extension as Mono prints it: lower-case hex bytes, a space apart.</summary>
        public static string KeyUsagePeriod(DateTime keyEnd, int declaredLength = 0x22)
        {
            // Each date is written as yyyyMMddHHmmss followed by Z. That makes 15 ASCII bytes,
            // matching the 0f length byte before each date.
            Func<DateTime, string> time = d => string.Join(" ", Encoding.ASCII.GetBytes(d.ToString("yyyyMMddHHmmss") + "Z").Select(b => b.ToString("x2")));
            // The default length 0x22 is 34: two tagged dates, each with 2 header bytes plus 15
            // content bytes. The start date is a year ago under 80, and keyEnd is under 81.
            return "30 " + declaredLength.ToString("x2") + " 80 0f " + time(DateTime.Now.AddYears(-1)) + " 81 0f " + time(keyEnd);
        }

        [Fact]
        public void Key_expiry_is_read_from_the_extension_and_reminds_nothing_far_from_expiry()
        {
            Signer.With(s =>
            {
                // The certificate has 400 days left and the key ends in 200, so about 200 days
                // come back. The range allows for the clock moving and for partial days.
                TimeSpan certificateLeft = TimeSpan.FromDays(400);
                TimeSpan keyLeft = (TimeSpan)s.Call("getPrivKeyExpiry", KeyUsagePeriod(DateTime.Now.AddDays(200)), certificateLeft, "x");
                Assert.InRange(keyLeft.TotalDays, 198, 201);
                // A declared length of 0x23 no longer matches the 34 bytes that follow, and the
                // result is zero.
                Assert.Equal(TimeSpan.Zero, s.Call("getPrivKeyExpiry", KeyUsagePeriod(DateTime.Now.AddDays(200), 0x23), certificateLeft, "x"));

                // Both date styles, 24-hour and 12-hour with a comma, lie 300 days ahead. After
                // Signer.Pump(300), no reminder dialog has been collected.
                s.Call("eespExtract_Priv_keys", "Friday, " + DateTime.Now.AddDays(300).ToString("dd MMMM yyyy") + " 14:00:00", certificateLeft, "x");
                s.Call("eespExtract_Priv_keys", "Friday, " + DateTime.Now.AddDays(300).ToString("dd MMMM yyyy") + ", 2:00 PM", certificateLeft, "x");
                Signer.Pump(300);
                Assert.Empty(Signer.TakeDialogs());
            });
        }
    }
}
