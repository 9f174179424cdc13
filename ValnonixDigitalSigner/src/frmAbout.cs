using System.Reflection;

namespace Valnonix.DigitalSigner
{
    /// <summary>The product name and version.</summary>
    public class frmAbout : ErrorForm
    {
        public frmAbout() : base("About Valnonix Digital Signer",
            "Valnonix Digital Signer\r\nVersion " + Assembly.GetExecutingAssembly().GetName().Version.ToString())
        {
        }
    }
}
