using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace Valnonix.DigitalSigner
{
    /// <summary>
    /// The online renewal reminder: the message, OK, and the link to the renewal guide, which is
    /// opened through the shell from the program's folder.
    /// </summary>
    public class ExpiryReminder : ErrorForm
    {
        private LinkLabel lnkGuide;

        public ExpiryReminder(string title, string message) : base(title, message)
        {
            lnkGuide = new LinkLabel();
            lnkGuide.AutoSize = true;
            lnkGuide.Margin = new Padding(3, 0, 3, 15);
            lnkGuide.Text = "EESP RENEWAL GUIDE";
            lnkGuide.LinkClicked += new LinkLabelLinkClickedEventHandler(lnkGuide_LinkClicked);
            layout.Controls.Add(lnkGuide);
            layout.Controls.SetChildIndex(lnkGuide, 1);
        }

        private void lnkGuide_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Process.Start(Path.Combine(AppContext.BaseDirectory, "EESP RENEWAL GUIDE.pdf"));
            }
            catch (Exception)
            {
                MessageBox.Show("Unable to open the renewal guide.", Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }
    }
}
