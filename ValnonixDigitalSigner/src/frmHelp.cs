namespace Valnonix.DigitalSigner
{
    /// <summary>What each toolbar button does.</summary>
    public class frmHelp : ErrorForm
    {
        public frmHelp() : base("Help",
            "Refresh: reads the folder tree again (F5).\r\n" +
            "Sign: signs every file in the Work Area into a .ent file (shown after a token login).\r\n" +
            "Extract: unpacks the original files from the .ent files in the Work Area.\r\n" +
            "Verify: shows the signer, signing time and original name of the selected .ent file.\r\n" +
            "View: opens the selected file; a .ent file is unpacked first.\r\n" +
            "Validate: checks the selected files against a list of approved plans.\r\n" +
            "Hash & QR: shows the name and SHA-256 hash of each selected file for its QR code.\r\n" +
            "Remove: takes the selected files off the Work Area (Delete key).\r\n" +
            "Clear: empties the Work Area, the Signed Files list and the Information Area.\r\n" +
            "Preferences: where signed and extracted files go, and the Hash & QR button.\r\n" +
            "Help, About, Exit: this help, the version, and closing the program.\r\n\r\n" +
            "Double-click a file in the file list, or drag it onto the Work Area, to queue it.")
        {
        }
    }
}
