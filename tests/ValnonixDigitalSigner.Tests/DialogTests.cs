using System;
using System.IO;
using System.Windows.Forms;
using Valnonix.DigitalSigner.Properties;
using Xunit;

namespace ValnonixDigitalSigner.Tests
{
    /// <summary>Preferences, About, Help, Exit and the renewal reminder.</summary>
    public class DialogTests
    {
        [Fact]
        public void Preferences_keep_the_custom_folder_for_the_next_extraction_and_switch_the_Hash_and_QR_button()
        {
            Pki.Install();
            Settings.Default.folderMode = 2;
            Signer.With(s =>
            {
                string custom = Temp.Folder();
                Signer.Answer((Action<Form>)(f =>
                {
                    Signer.Field<RadioButton>(f, "rbCustomFolder").Checked = true;
                    Signer.Field<TextBox>(f, "txtOutputFolder").Text = custom;
                    Assert.True(Signer.Field<CheckBox>(f, "chkHashnQR").Checked);
                    Signer.Field<CheckBox>(f, "chkHashnQR").Checked = false;
                    Signer.Field<Button>(f, "btnOK").PerformClick();
                }));
                s.Click("tsPreference");
                Settings.Default.Reload();
                Assert.Equal(3, Settings.Default.folderMode);
                Assert.Equal(custom, Settings.Default.outputFolderPath);
                Assert.False(s.Get<ToolStripButton>("tsHashnQRGen").Visible);

                bool kept = false;
                Signer.Answer((Action<Form>)(f =>
                {
                    kept = Signer.Field<RadioButton>(f, "rbCustomFolder").Checked && !Signer.Field<CheckBox>(f, "chkHashnQR").Checked;
                    Signer.Field<RadioButton>(f, "rbAskFolder").Checked = true;
                    Signer.Field<Button>(f, "btnCancel").PerformClick();
                }));
                s.Click("tsPreference");
                Assert.True(kept);
                Assert.Equal(3, Settings.Default.folderMode);

                s.Queue(s.Signed("a.txt", "alpha"));
                s.Click("tsExtract");
                Assert.Equal("alpha", File.ReadAllText(Path.Combine(custom, "a.txt")));
            });
        }

        [Fact]
        public void About_and_Help_show_their_text_and_Exit_closes_the_window()
        {
            Signer.With(s =>
            {
                s.Click("tsAbout");
                s.Click("tsHelp");
                var dialogs = Signer.TakeDialogs();
                Assert.Equal("About Valnonix Digital Signer: Valnonix Digital Signer\r\nVersion 1.0.0.0", dialogs[0]);
                Assert.StartsWith("Help: Refresh: reads the folder tree again (F5).\r\nSign: signs every file", dialogs[1]);

                s.Click("tsExit");
                Assert.True(s.Form.IsDisposed);
            });
        }

        [Fact]
        public void A_key_ending_within_90_days_shows_the_renewal_reminder_with_its_guide_link()
        {
            Signer.With(s =>
            {
                DateTime keyEnd = DateTime.Now.AddDays(30);
                s.Call("getPrivKeyExpiry", TokenTests.KeyUsagePeriod(keyEnd), TimeSpan.FromDays(400), "x");
                Assert.Equal(new[] { "Digitial Signer Signing Key Renewal Notification : Your Valnonix certificate is due for online renewal , Please Click the Link(EESP RENEWAL GUIDE) below to renew it before : "
                    + keyEnd.ToString("dd-MMM-yyyy") + " EESP RENEWAL GUIDE" }, Signer.TakeDialogs());
            });
        }
    }
}
