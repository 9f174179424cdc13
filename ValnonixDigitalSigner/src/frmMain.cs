/*
 * Main window of a desktop signing tool: it loads a PKCS#11 token library, takes files dropped for
 * signing, and runs background workers that find hardware-backed signing certificates and warn
 * about expiry. The constructor opens the first slot holding a token and wires both
 * BackgroundWorkers, and slotRetrieve starts when the form loads. keyStoreWorker_DoWork checks the
 * root store for the configured CA, collects certificates whose private key is on a hardware
 * device, and updates the token panel through Invoke. For a single certificate it passes the
 * extension text to one of two parsers that choose a renewal message.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;
using eToken;
using static eToken.PKCS11;
using System.Security.Cryptography.X509Certificates;
using Hypercoder.Windows.Forms;
using System.Threading.Tasks;


namespace Valnonix.DigitalSigner
{
    public partial class frmMain : System.Windows.Forms.Form
    {
        /// <summary>
        /// Shared DSCrypto instance, used in this code only for Log calls from the worker and from
        /// getPrivKeyExpiry; keyStoreWorker_DoWork builds its own instance for the certificate
        /// check.
        /// </summary>
        public DSCrypto crypto = new DSCrypto();

        /// <summary>
        /// Set back to 0 by keyStoreWorker_DoWork when no certificate is found.
        /// </summary>
        int notify_once_only = 0;

        TaskCompletionSource<bool> processCompletionSource;
        private Process externalProcess;

		/// <summary>
		/// slot holds the first slot with a token present. It is set in the constructor only when
		/// the slot list call succeeds and returns at least one entry; otherwise it stays null.
		/// </summary>
		public int loggedIn = 0; private eToken.PKCS11.Slot slot;
        private bool startprogress = false;
        private bool noTknDriver = false;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private Hypercoder.Windows.Forms.FileList fileList1;
        private System.Windows.Forms.ContextMenuStrip ctxMenuSign;
        private System.Windows.Forms.ToolStripMenuItem signFileToolStripMenuItem;
        private FolderBrowserDialog folderBrowserDialog1;
        private ContextMenuStrip ctxMenuSignedFiles;
        private ToolStripMenuItem copyToFolderToolStripMenuItem;
        private Panel panel8;
        private Panel panel7;
        private Label label4;
        private Panel panel10;
        private Panel panel9;
        private Label label5;
        private ToolStripMenuItem extractToolStripMenuItem;
        private ToolStripMenuItem viewSigToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripMenuItem clearToolStripMenuItem;
        private ContextMenuStrip ctxMenuSignerInfo;
        private ToolStripMenuItem tsSaveInfoAreaData;
        private ToolStripMenuItem tsCopy;
        private ToolStripMenuItem tsSelectAll;
        private ToolStripMenuItem tsClearInfoArea;
        private SaveFileDialog saveFileDialog1;
        private ToolStripMenuItem viewFileToolStripMenuItem;
        private ToolStripMenuItem removeSelectedItemsToolStripMenuItem;
        private ToolStripMenuItem clearWorkAreaSignedExtractedFileDetailsAreaToolStripMenuItem;
        private BackgroundWorker BackGroundWorker;
        private BackgroundWorker slotRetrieve;
        private SplitContainer splitContainer4;
        private SplitContainer splitContainer3;
        private SplitContainer splitContainer5;
        private GroupBox groupBox2;
        /// <summary>
        /// Rows hold the file name, the full path and the size in KB, as filled by
        /// lvFilesToBeSigned_DragDrop.
        /// </summary>
        private ListView lvFilesToBeSigned;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader4;
        private GroupBox groupBox6;
        private ListView lvSignedFiles;
        private ColumnHeader colFileName;
        private ColumnHeader colFilePath;
        private ColumnHeader colSignTime;
        private ColumnHeader colFileSize;
        private SplitContainer splitContainer6;
        private GroupBox groupBox3;
        private TextBox txtSignerInfo;
        private GroupBox groupBox1;
        private Button btnViewTokenDetails;
        /// <summary>
        /// Shows the single certificate's NotAfter as "dd MMM yyyy HH:mm:ss", or NA.
        /// </summary>
        private Label lblCertExpiry;
        /// <summary>
        /// Made visible again by keyStoreWorker_RunWorkerCompleted; its text is the worker's final
        /// token status.
        /// </summary>
        private Label lblTokenInfo;
        private Label label3;
        private Label label2;
        private Label label1;
        private GroupBox groupBox4;
        private ToolStrip toolStrip3;
        private ToolStripButton tsRefresh;
        private ToolStripButton tsSign;
        private ToolStripButton tsExtract;
        private ToolStripButton tsVerify;
        private ToolStripButton tsPDFApproval;
        private ToolStripButton tsViewDocument;
        private ToolStripButton tsRemovefromList;
        private ToolStripButton tsClearedSignedFiles;
        private ToolStripButton tsPreference;
        private ToolStripButton tsHelp;
        private ToolStripButton tsExit;
        private ToolStripButton tsAbout;
        /// <summary>
        /// Shown while keyStoreWorker runs. Its value is the reported percentage divided by 10, so
        /// the steps 10 to 100 become 1 to 10.
        /// </summary>
        private ProgressBar tokenDetector;
        private BackgroundWorker keyStoreWorker;
        private FileList fileList2;
        /// <summary>
        /// Shows the formatted subject DN of the single found certificate, or NA.
        /// </summary>
        private TextBox txtLoggedInUser;
        public FolderTree folderTree1;
        private ProgressBar progressBar1;
        private ToolStripButton tsHashnQRGen;
        private ToolStripButton tsFileHash;
        private ToolStripButton tsCloudSign;
        private ToolStripButton tsValidatePdf;
        private ToolStripMenuItem checkPlansToolStripMenuItem;
        private ToolStripMenuItem checksumToolStripMenuItem;
        private ToolStripMenuItem validateSignatureToolStripMenuItem;

        public frmMain()
        {
          
            InitializeComponent();
            
            // The window title carries the executing assembly's version.
            Text = "Valnonix Digital Signer ver " +
                 System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
           
            eToken.PKCS11.Slot[] slots = null; 
            
            try
            {
                // Loads the named PKCS#11 module. If loading or the slot query fails, the catch
                // shows the driver message and slots stays null, so the token block below is
                // skipped and the form still builds.
                eToken.PKCS11.Initialize("etoken.dll");
                // Passing true asks only for slots that have a token inserted.
                slots = eToken.PKCS11.GetSlotList(true); 
            }
            catch (Exception)
            {
                System.Windows.Forms.MessageBox.Show("Please install SAC token driver", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
               
            }
            
            if (slots != null && slots.Length > 0)
            {
                // Only the first slot is used, even when several tokens are inserted.
                slot = slots[0];
                // Opens a serial, read-write session; the two flags are combined and cast to the
                // wrapper's session type.
                eToken.PKCS11.Session session = eToken.PKCS11.OpenSession(slot, (CK_SESSION)(eToken.PKCS11.CKF_SERIAL_SESSION | eToken.PKCS11.CKF_RW_SESSION));
                // Matches token objects that meet all three attributes: stored on the token, of
                // certificate class, and of X.509 category.
                eToken.PKCS11.Object[] certObjects = session.FindObjects(new eToken.PKCS11.Attribute[] {
						    new eToken.PKCS11.Attribute(CK_ATTRIBUTE.CKA_TOKEN, true),
						    new eToken.PKCS11.Attribute(CK_ATTRIBUTE.CKA_CLASS, CK_OBJECT_CLASS.CKO_CERTIFICATE),
						    new eToken.PKCS11.Attribute(CK_ATTRIBUTE.CKA_CERTIFICATE_CATEGORY, CK_CERTIFICATE_TYPE.CKC_X_509)});
                foreach (eToken.PKCS11.Object certObject in certObjects)
                {
                    byte[] cert = (byte[])certObject.Get(session, CK_ATTRIBUTE.CKA_VALUE);
                    X509Certificate x509cert = new X509Certificate(cert);
                }

                try
                {
                    // OpenExistingOnly fails rather than create a missing store. That failure,
                    // like any other here, is caught below and only written to the console.
                    X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                    store.Open(OpenFlags.OpenExistingOnly);
                    foreach (X509Certificate2 cert in store.Certificates)
                    {
                        // A certificate whose key is not an RSACryptoServiceProvider throws on the
                        // cast; the empty catch skips it and the loop goes on.
                        try
                        {
                            System.Security.Cryptography.RSACryptoServiceProvider rsaProvider = (System.Security.Cryptography.RSACryptoServiceProvider)cert.PrivateKey;
                            if (rsaProvider != null)
                            {
                                if (rsaProvider.CspKeyContainerInfo.ProviderName == "eToken Base Cryptographic Provider")
                                {
                                }
                            }

                        }
                        catch (Exception)
                        {
                        }
                    }
                    store.Close();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            // slotRetrieve can report progress and accept cancellation. Its handlers are wired
            // here, and frmMain_Load starts it.
            slotRetrieve = new BackgroundWorker();
            slotRetrieve.DoWork += new DoWorkEventHandler(slotRetrieve_DoWork);
            slotRetrieve.ProgressChanged += new ProgressChangedEventHandler(slotRetrieve_ProgressChanged);
            slotRetrieve.RunWorkerCompleted += new RunWorkerCompletedEventHandler(slotRetrieve_RunWorkerCompleted);
            slotRetrieve.WorkerReportsProgress = true;
            slotRetrieve.WorkerSupportsCancellation = true;

            // keyStoreWorker is set up the same way; its DoWork expects an int argument.
            keyStoreWorker = new BackgroundWorker();
            keyStoreWorker.DoWork += new DoWorkEventHandler(keyStoreWorker_DoWork);
            keyStoreWorker.ProgressChanged += new ProgressChangedEventHandler(keyStoreWorker_ProgressChanged);
            keyStoreWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(keyStoreWorker_RunWorkerCompleted);
            keyStoreWorker.WorkerReportsProgress = true;
            keyStoreWorker.WorkerSupportsCancellation = true;
            KeyDown += new KeyEventHandler(frmMain_KeyDown);
        }
        /// <summary>
        /// Runs after DoWork ends, whether it finished or threw, and does not read e.Error. It only
        /// shows the status label again and hides the progress bar.
        /// </summary>
        private void keyStoreWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            lblTokenInfo.Invoke(new System.Windows.Forms.MethodInvoker(delegate() { lblTokenInfo.Visible = true; }));
            tokenDetector.Invoke(new System.Windows.Forms.MethodInvoker(delegate() { tokenDetector.Visible = false; }));
        
        }

        /// <summary>
        /// Takes the worker's reports of 10, 20, 40, 50, 80 and 100 and sets the bar to 1 through
        /// 10.
        /// </summary>
        private void keyStoreWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {   
            tokenDetector.Show();
            tokenDetector.Value = e.ProgressPercentage / 10;

        }

        /// <summary>
        /// Finds the user's signing certificate and fills the token panel. In order, it requires a
        /// root issued by the configured CA, gathers hardware-backed signing certificates, branches
        /// on their count, then resets them and reports 100. The cast of e.Argument sits outside
        /// the try, so a missing or non-int argument ends the worker and reaches RunWorkerCompleted
        /// as e.Error.
        /// </summary>
        private void keyStoreWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            X509Certificate2Collection cryptoCerts = new X509Certificate2Collection();
            // A value of 1 shows the subject and expiry of a single found certificate and runs the
            // expiry checks; any other value shows NA.
            int findCert = (int)e.Argument;

            try
            {
                string serialNoMsg="";
                keyStoreWorker.ReportProgress(10);

                // The controls belong to the UI thread, so each update from this worker thread
                // goes through Invoke.
                lblTokenInfo.Invoke(new MethodInvoker(delegate() { lblTokenInfo.Text = "Reading Token Info..."; }));
                tokenDetector.Invoke(new MethodInvoker(delegate() { tokenDetector.Visible = true; }));

                String CAName = Valnonix.DigitalSigner.Properties.Settings.Default.testCA;
                CAName = Valnonix.DigitalSigner.Properties.Settings.Default.prodCA;
                keyStoreWorker.ReportProgress(20);

                // The root store is searched by issuer DN with validOnly false, so expired or
                // untrusted matches still count.
                X509Store store2 = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
                store2.Open(OpenFlags.ReadOnly);
                X509Certificate2Collection cers = store2.Certificates.Find(X509FindType.FindByIssuerDistinguishedName, CAName, false);
                keyStoreWorker.ReportProgress(40);
                // Signing is refused unless a root in the current user store was issued by the
                // configured CA. The store is closed before that refusal is thrown.
                if (cers.Count == 0)
                {
                   store2.Close();
                   throw new Exception("Please install Valnonix CA Certificate before signing !");
                }
                store2.Close();
                X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                // Candidates are the certificates with a DigitalSignature key usage; passing false
                // means their validity is not checked.
                X509Certificate2Collection certCollection = store.Certificates.Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, false);
                keyStoreWorker.ReportProgress(50);
                DSCrypto oCrypto = new DSCrypto();
                foreach (X509Certificate2 cert in certCollection)
                {
                    // A certificate is kept only if DSCrypto accepts its authority key identifier,
                    // it has a private key, and that key's CSP reports a hardware device. A key
                    // that is not a CSP key, or that cannot be opened, throws and is skipped
                    // without notice.
                    if (oCrypto.CheckAuthorityKeyIdentifier(cert) && (cert.HasPrivateKey))
                    {
                        try
                        {
                            System.Security.Cryptography.ICspAsymmetricAlgorithm csp = (System.Security.Cryptography.ICspAsymmetricAlgorithm)cert.PrivateKey;
                            if (csp.CspKeyContainerInfo.HardwareDevice)
                            {
                                cryptoCerts.Add(cert);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                store.Close();
                keyStoreWorker.ReportProgress(80);
                // The count decides what happens next: more than one asks the user to remove the
                // extra tokens, exactly one shows details, and zero shows NA.
                if (cryptoCerts.Count > 1)
                {
                    // multiple token scenario 
                    serialNoMsg = "More than one token has been detected.";
                    txtLoggedInUser.Invoke(new MethodInvoker(delegate() { txtLoggedInUser.Text = "NA"; }));
                    lblCertExpiry.Invoke(new MethodInvoker(delegate() { lblCertExpiry.Text = "NA"; }));
                    MessageBox.Show("Please remove all tokens except user token.", "User Information", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                }
                else if (cryptoCerts.Count == 1)
                {
                    // single token scenario 
                    serialNoMsg = "Token present";

                    if (findCert == 1)
                    {
                        // formatDN rearranges the subject. A subject with no serialNumber makes it
                        // throw, which lands in the catch below.
                        txtLoggedInUser.Invoke(new MethodInvoker(delegate() { txtLoggedInUser.Text = formatDN(cryptoCerts[0].Subject); }));
                        lblCertExpiry.Invoke(new MethodInvoker(delegate() { lblCertExpiry.Text = cryptoCerts[0].NotAfter.ToString("dd MMM yyyy HH:mm:ss"); }));
                        // Measured against the local clock, so a negative value means already
                        // expired. Math.Floor turns 45.7 days into 45.
                        TimeSpan t = cryptoCerts[0].NotAfter - System.DateTime.Now;

                        if (t.TotalDays < 0)
                        {
                            MessageBox.Show("User certificate has expired !", "User Information", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        }
                        else
                        {
                            MessageBox.Show("User certificate expires in " + Convert.ToString(Math.Floor(t.TotalDays)) + " days. User is required to login to the token before expiry via Entrust Certificate Agent for auto renewal of certificate.", "User Information", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                        }
                        // The extension is read as a formatted string, not decoded as ASN.1; a
                        // certificate without it gives an empty string, and no key reminder is
                        // derived.
                        string ASN1format = cryptoCerts[0].Extensions["2.5.29.16"] == null ? "" : cryptoCerts[0].Extensions["2.5.29.16"].Format(true).Trim();

                        // Both parsers receive this as the signing certificate's remaining time,
                        // along with the dd-MMM-yyyy text used in their messages.
                        TimeSpan Expire_t = cryptoCerts[0].NotAfter - System.DateTime.Now;

                        string Expiry_date = cryptoCerts[0].NotAfter.ToString("dd-MMM-yyyy");

                        // Text that shows both labels goes to eespExtract_Priv_keys, which reads
                        // the date after "Not after". Any other non-empty text is handled by
                        // getPrivKeyExpiry as a hex dump.
                        if ((ASN1format.IndexOf("Not before") != -1) && (ASN1format.IndexOf("Not after") != -1))
                        {

                            int index1 = ASN1format.IndexOf("Not before");
                            int index2 = ASN1format.IndexOf("Not after");

                            ASN1format.Substring(index1 + 11, (index2 - 11));

                            // Adding 10 to index2 skips "Not after" and the character that follows
                            // it.
                            string not_after = ASN1format.Substring(index2 + 10);

                            eespExtract_Priv_keys(not_after, Expire_t, Expiry_date);
                        }

                        else if (ASN1format != "")
                        {
                            getPrivKeyExpiry(ASN1format, Expire_t, Expiry_date);
                        }
                    }
                    else
                    {
                        txtLoggedInUser.Invoke(new MethodInvoker(delegate() { txtLoggedInUser.Text = "NA"; }));
                        lblCertExpiry.Invoke(new MethodInvoker(delegate() { lblCertExpiry.Text = "NA"; }));
                    }
                }
                else
                {
                    serialNoMsg = "No Token Detected.";
                    txtLoggedInUser.Invoke(new MethodInvoker(delegate() { txtLoggedInUser.Text = "NA"; }));
                    lblCertExpiry.Invoke(new MethodInvoker(delegate() { lblCertExpiry.Text = "NA"; }));
                    notify_once_only = 0;
                    
                }
                // Reset releases each certificate's resources on this normal path; the catch below
                // does the same.
                for (int i = 0; i < cryptoCerts.Count; i++)
                {
                    cryptoCerts[i].Reset();
                }
                tokenDetector.Invoke(new MethodInvoker(delegate() { tokenDetector.Visible = false; }));
                lblTokenInfo.Invoke(new MethodInvoker(delegate() 
                { 
                    lblTokenInfo.Text = serialNoMsg;
                }));
                keyStoreWorker.ReportProgress(100);
                GC.Collect();
            }
            catch (Exception ex)
            {
                for (int i = 0; i < cryptoCerts.Count; i++)
                {
                    cryptoCerts[i].Reset();
                }
                GC.Collect();
                // Any failure ends up here and shows its message, then the stack trace is logged.
                // This covers the missing-CA exception and parse errors thrown by formatDN or the
                // expiry helpers.
                System.Windows.Forms.MessageBox.Show(ex.Message, "User Information", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                crypto.Log("    [keyStoreWorker_DoWork] exception = " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reads a space-separated hex dump of the extension and checks each declared length before
        /// it reads the element tagged 81 as digit characters. If a check fails or a tag is absent,
        /// it shows nothing and returns a zero TimeSpan; the caller ignores the return value. A
        /// substring that runs past the end of the text throws to the caller's catch.
        /// </summary>
        private TimeSpan getPrivKeyExpiry(String ASN1format, TimeSpan SK_days_left, string sign_key_expiry)
        {
            TimeSpan PK_days_left = new TimeSpan();

            // Characters 3 and 4 are the second byte, the outer length, and adding 2 counts the
            // tag and length bytes. For "30 06 ..." the whole value must be 8 bytes, which is 16
            // hex digits once spaces are removed.
            string positionTwo = ASN1format.Substring(3, 2);
            int dats_len_byte = Convert.ToInt32(positionTwo, 16) + 2;

            int New_ASN1_len = ASN1format.Replace(" ", "").Length;

            if (dats_len_byte == ((New_ASN1_len / 2)))
            {
                // The first "80" marks the first element. The two hex digits after it, past one
                // space, give its content length.
                int index1 = ASN1format.IndexOf("80");
                if (index1 != -1)
                {
                    string firstAt80 = ASN1format.Substring(index1 + 3, 2);
                    int tag_1_len_hex = Convert.ToInt32(firstAt80, 16);

                    int index2 = ASN1format.IndexOf("81");
                    if (index2 != -1)
                    {
                        // index3 is the first place that length string appears. The content from
                        // there up to the "81" tag is counted in hex digits without spaces and
                        // must equal the declared length.
                        int index3 = ASN1format.IndexOf(firstAt80);
                        if (index3 != -1)
                        {
                            int dat_size = index2 - index3;
                            string ASN1Dat1 = ASN1format.Substring(index3 + 2, dat_size - 2);
                            int ASN1Dat1len = ASN1Dat1.Replace(" ", "").Length;

                            if (tag_1_len_hex == (ASN1Dat1len / 2))
                            {
                                string firstAt81 = ASN1format.Substring(index2 + 3, 2);
                                int tag_2_len_hex = Convert.ToInt32(firstAt81, 16);

                                // The search restarts at "81", so the second element's length is
                                // found after its own tag. Every hex digit after that length must
                                // together match it.
                                string subASN1format = ASN1format.Substring(index2);
                                int index4 = subASN1format.IndexOf(firstAt81);
                                if (index4 != -1)
                                {
                                    string ASN1Dat2 = subASN1format.Substring(index4 + 2).Replace(" ", "");
                                    int ASN1Dat2len = ASN1Dat2.Length;

                                    if (tag_2_len_hex == (ASN1Dat2len / 2))
                                    {
                                        // The second element's first 8 hex digits give the year,
                                        // then 4 give the month and 4 the day. Each byte is an
                                        // ASCII digit whose value is its second hex character, so
                                        // keeping the odd indexes of "3436" gives "46".
                                        string year_in_hex = ASN1Dat2.Substring(0, 8);
                                        string mth_in_hex = ASN1Dat2.Substring(8, 4);
                                        string date_in_hex = ASN1Dat2.Substring(12, 4);

                                        string year = "";
                                        for (int i = 0; i < year_in_hex.Length; i++)
                                        {
                                            if (i % 2 != 0)
                                            {
                                                year = year + year_in_hex[i];

                                            }
                                        }

                                        string mth = "";
                                        for (int i = 0; i < mth_in_hex.Length; i++)
                                        {
                                            if (i % 2 != 0)
                                            {
                                                mth = mth + mth_in_hex[i];
                                            }
                                        }

                                        string date = "";
                                        for (int i = 0; i < date_in_hex.Length; i++)
                                        {
                                            if (i % 2 != 0)
                                            {
                                                date = date + date_in_hex[i];
                                            }
                                        }

                                        // The parts are joined as day/month/year and parsed with
                                        // en-GB rules, which read the first number as the day. A
                                        // fixed 2:00 PM time is added.
                                        string exp_dat = date + "/" + mth + "/" + year;
                                        crypto.Log("    [getPrivKeyExpiry] exp_dat = " + exp_dat);

                                        IFormatProvider culture = new System.Globalization.CultureInfo("en-GB", true);
                                        DateTime formatted_exp_date = Convert.ToDateTime(exp_dat + " 2:00:00 PM", culture);
                                        crypto.Log("    [getPrivKeyExpiry] formatted_exp_date = " + formatted_exp_date.ToString());

                                        string env_Expiry_date = formatted_exp_date.ToString("dd-MMM-yyyy");
                                        // Days left for the key, measured against the local
                                        // current time.
                                        PK_days_left = formatted_exp_date - System.DateTime.Now;

                                        // Only the first matching case shows a form. The signing
                                        // certificate's state (expired, then under 90 days) wins
                                        // over the key date's (past, then under 90 days). With 200
                                        // days left on the certificate and 30 on the key, only the
                                        // reminder appears.
                                        if (SK_days_left.TotalDays < 0)
                                        {
                                            ErrorForm ERR = new ErrorForm("Digitial Signer Signing Key Renewal Notification  ", " Your Valnonix Certificate has expired on : " + sign_key_expiry + "\r\n Please visit Valnonix office personally to renew your certificate.");
                                            ERR.ShowDialog();
                                        }
                                        else if (SK_days_left.TotalDays < 90)
                                        {
                                            ErrorForm ERR = new ErrorForm("Digitial Signer Signing Key Renewal Notification  ", " Your Valnonix Certificate would be expiring soon  \r\nPlease visit Valnonix office personally to renew the certificate before : " + sign_key_expiry + "\r\n Otherwise digital signing would no longer be possible.");
                                            ERR.ShowDialog();
                                        }
                                        else if (PK_days_left.TotalDays < 0)
                                        {
                                            ErrorForm ERR = new ErrorForm("Digitial Signer Private Key Expire Notification  ", " You have missed the dateline for online certificate renewal.  \r\nPlease proceed to Valnonix office personally to renew the certificate \r\nYou would need to personally visit Valnonix office to renew your Valnonix Certificate before : " + sign_key_expiry + "\r\n Otherwise digital signing would no longer be possible.");
                                            ERR.ShowDialog();
                                        }
                                        else if (PK_days_left.TotalDays < 90)
                                        {
                                            // ExpiryReminder is used only in this online-renewal
                                            // case; the other three cases use ErrorForm.
                                            ExpiryReminder ERR = new ExpiryReminder("Digitial Signer Signing Key Renewal Notification ", "Your Valnonix certificate is due for online renewal , Please Click the Link(EESP RENEWAL GUIDE) below to renew it before : " + env_Expiry_date);
                                            ERR.ShowDialog();
                                        }
                                    }


                                }
                            }
                        }
                    }
                }
            }

            return PK_days_left;
        }

        /// <summary>
        /// Reads the date after "Not after" in decoded extension text, then makes the same four-way
        /// choice of message as getPrivKeyExpiry. It takes the text after the first ", ". If a
        /// second comma follows, the part before that comma is the date and four characters after
        /// the next ", " are the time. Otherwise, if a ":" is present, the date ends two characters
        /// before it. Nothing is shown when no comma is found.
        /// </summary>
        private void eespExtract_Priv_keys(string not_after, TimeSpan SK_days_left, string sign_key_expiry)
        {
            TimeSpan NEWExpire_t;

            int index1 = not_after.IndexOf(",");
            if (index1 != -1)
            {
                string _1st_date = not_after.Substring(index1 + 2);

                int index2 = _1st_date.IndexOf(",");
                int index3 = _1st_date.IndexOf(":");
                if (index2 != -1)
                {
                    string e_date = _1st_date.Substring(0, index2);
                    string e_time = _1st_date.Substring(index2 + 2, 4);

                    // Spaces become "-" before DateTime.Parse, which uses the current culture.
                    // Text it cannot read throws to the caller's catch.
                    DateTime d = DateTime.Parse((e_date + " " + e_time).Trim().Replace(" ", "-"));

                    NEWExpire_t = d - System.DateTime.Now;
                    string NEWExpiry_date = d.ToString("dd-MMM-yyyy");

                    if (SK_days_left.TotalDays < 0)
                    {
                        ErrorForm ERR = new ErrorForm("Digitial Signer Signing Key Renewal Notification  ", " Your Valnonix Certificate has expired on : " + sign_key_expiry + "\r\n Please visit Valnonix office personally to renew your certificate.");
                        ERR.ShowDialog();
                    }
                    else if (SK_days_left.TotalDays < 90)
                    {
                        ErrorForm ERR = new ErrorForm("Digitial Signer Signing Key Renewal Notification  ", " Your Valnonix Certificate would be expiring soon  \r\nPlease visit Valnonix office personally to renew the certificate before : " + sign_key_expiry + "\r\n Otherwise digital signing would no longer be possible.");
                        ERR.ShowDialog();
                    }
                    else if (NEWExpire_t.TotalDays < 0)
                    {
                        ErrorForm ERR = new ErrorForm("Digitial Signer Private Key Expire Notification  ", " You have missed the dateline for online certificate renewal.  \r\nPlease proceed to Valnonix office personally to renew the certificate \r\nYou would need to personally visit Valnonix office to renew your Valnonix Certificate before : " + sign_key_expiry + "\r\n Otherwise digital signing would no longer be possible.");
                        ERR.ShowDialog();
                    }
                    else if (NEWExpire_t.TotalDays < 90)
                    {
                        ExpiryReminder ERR = new ExpiryReminder("Digitial Signer Signing Key Renewal Notification ", "Your Valnonix certificate is due for online renewal , Please Click the Link(EESP RENEWAL GUIDE) below to renew it before : " + NEWExpiry_date);
                        ERR.ShowDialog();
                    }
                }

                else if (index3 != -1)
                {
                  
                    // Subtracting 2 from index3 drops the two characters before ":". For "A B
                    // 10:30" the colon is at 6, so Substring(0, 4) is "A B ", which is trimmed and
                    // joined as "A-B".
                    string UpdatedExpireDate = _1st_date.Substring(0, index3 - 2).Trim().Replace(" ", "-");
                    Console.WriteLine(UpdatedExpireDate);

                    DateTime d = DateTime.Parse(UpdatedExpireDate);

                    NEWExpire_t = d - System.DateTime.Now;
                    string NEWExpiry_date = d.ToString("dd-MMM-yyyy");

                    // Same order as the first branch: the certificate's own expiry is checked
                    // before the key date.
                    if (SK_days_left.TotalDays < 0)
                    {
                        ErrorForm ERR = new ErrorForm("Digitial Signer Signing Key Renewal Notification  ", " Your Valnonix Certificate has expired on : " + sign_key_expiry + "\r\n Please visit Valnonix office personally to renew your certificate.");
                        ERR.ShowDialog();
                    }
                    else if (SK_days_left.TotalDays < 90)
                    {
                        ErrorForm ERR = new ErrorForm("Digitial Signer Signing Key Renewal Notification  ", " Your Valnonix Certificate would be expiring soon  \r\nPlease visit Valnonix office personally to renew the certificate before : " + sign_key_expiry + "\r\n Otherwise digital signing would no longer be possible.");
                        ERR.ShowDialog();
                    }
                    else if (NEWExpire_t.TotalDays < 0)
                    {
                        ErrorForm ERR = new ErrorForm("Digitial Signer Private Key Expire Notification  ", " You have missed the dateline for online certificate renewal.  \r\nPlease proceed to Valnonix office personally to renew the certificate \r\nYou would need to personally visit Valnonix office to renew your Valnonix Certificate before : " + sign_key_expiry + "\r\n Otherwise digital signing would no longer be possible.");
                        ERR.ShowDialog();
                    }
                    else if (NEWExpire_t.TotalDays < 90)
                    {
                        ExpiryReminder ERR = new ExpiryReminder("Digitial Signer Signing Key Renewal Notification ", "Your Valnonix certificate is due for online renewal , Please Click the Link(EESP RENEWAL GUIDE) below to renew it before : " + NEWExpiry_date);
                        ERR.ShowDialog();
                    }

                }
            }
            
        }



        /// <summary>
        /// Rearranges a subject DN into "serialNumber=... + cn=..., ou=..., o=..., c=...". A DN with
        /// no serialNumber makes IndexOfAny throw; an attribute that is missing is left out.
        /// </summary>
        private String formatDN(String DN)
        {
            int i = 0;
            int iPos = 0;
            int iPosAfter = 0;

            // A serial number printed in OID form is renamed, so the searches below, which look
            // for the name, find it.
            string cleanedDN = DN.Replace("OID.2.5.4.5", "serialNumber");

            string[] DN_attributes = { "cn=", "ou=", "o=", "c=" };
            String formatedDN = "";
            String attribute = "";
            String partnerIDAttribute = "";

            // Handles a serial number joined to another attribute by "+". For "CN=A +
            // SERIALNUMBER=123, O=B, C=C", the substring runs from "+" to the first ", ", giving
            // "SERIALNUMBER=123" and leaving "CN=A , O=B, C=C".
            int index_number = cleanedDN.ToLower().IndexOf("+ serialnumber=");
            if (index_number > -1)
            {
                partnerIDAttribute = cleanedDN.Substring(index_number, cleanedDN.IndexOf(", ") - index_number);
                // The replacement is made on the renamed DN, so a serial number printed as an OID
                // is found there too.
                cleanedDN = cleanedDN.Replace(partnerIDAttribute, "");
                partnerIDAttribute = partnerIDAttribute.Replace("+ ", "");
            }
            else
            {
                index_number = cleanedDN.ToLower().IndexOf("serialnumber=");
                // Handles a serial number placed before a " +", or an RDN of its own, which ends
                // at the next "," or at the end. For example, "SERIALNUMBER=123 + CN=A, O=B,
                // C=C" gives "SERIALNUMBER=123".
                iPosAfter = cleanedDN.IndexOfAny(new char[] { '+', ',' }, index_number);
                partnerIDAttribute = cleanedDN.Substring(index_number, (iPosAfter < 0 ? cleanedDN.Length : iPosAfter) - index_number).Trim();
                cleanedDN = cleanedDN.Replace(partnerIDAttribute, "");
            }

            // The serial number always leads the result, followed by " + ".
            formatedDN = partnerIDAttribute + " + ";

            // The array order sets the output order. i moves on only when no more of the current
            // name remain, so repeated attributes such as two ou= values are all copied, in DN
            // order.
            while (i < DN_attributes.Length)
            {
                // An attribute name that is not in the DN is skipped.
                iPos = cleanedDN.ToLower().IndexOf(DN_attributes[i]);
                if (iPos < 0)
                {
                    i++;
                    continue;
                }
                // An attribute ends at the next comma or, for the last one, at the end of the
                // remaining text.
                iPosAfter = cleanedDN.IndexOf(",", iPos, (cleanedDN.Length - iPos));
                if (iPosAfter < 0)
                {
                    iPosAfter = cleanedDN.Length;
                }

                attribute = cleanedDN.Substring(iPos, iPosAfter - iPos);
                // Cutting the attribute out keeps the same text from being found again on the next
                // pass.
                cleanedDN = cleanedDN.Replace(attribute, "");
                formatedDN = formatedDN + attribute.Trim() + ", ";

                if (!cleanedDN.ToLower().Contains(DN_attributes[i]))
                {
                    i++;
                }
            }
            // Cuts the final ", " left by the loop. The example above ends as "serialNumber=123 +
            // CN=A, O=B, C=C".
            formatedDN = formatedDN.Remove(formatedDN.LastIndexOf(",")).Trim();
            formatedDN = formatedDN.Replace("SERIALNUMBER", "serialNumber");
            return formatedDN;
        }       

        /// <summary>
        /// Starts slotRetrieve once the form has loaded. RunWorkerAsync throws if that worker is
        /// already running.
        /// </summary>
        private void frmMain_Load(object sender, EventArgs e)
        {
            slotRetrieve.RunWorkerAsync();
        }

        /// <summary>
        /// Drag source for the file browser list. The selected paths are packed as string[], so the
        /// drop handler's second branch reads them.
        /// </summary>
        private void fileList1_ItemDrag(object sender, ItemDragEventArgs e)
        {
            string[] selected = new string[fileList1.SelectedItems.Count];
            for (int i = 0; i < selected.Length; i++)
            {
                selected[i] = fileList1.SelectedItems[i].FilePath;
            }
            fileList1.DoDragDrop(selected, DragDropEffects.Copy);
        }

        /// <summary>
        /// Shell drags carry FileDrop and drags from fileList1 carry string[]. Any other data
        /// leaves Effect at None, so the drop is refused.
        /// </summary>
        private void lvFilesToBeSigned_DragEnter(object sender, DragEventArgs e)
        {
            this.Focus();
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.All;
            }
            else if (e.Data.GetDataPresent(typeof(string[])))
            {
                e.Effect = DragDropEffects.All;
            }
        }

        /// <summary>
        /// Adds each dropped path that is an existing file as a row holding its name, full path and
        /// size in KB.
        /// </summary>
        private void lvFilesToBeSigned_DragDrop(object sender, DragEventArgs e)
        {
            string[] dropped = null;
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                dropped = (string[])e.Data.GetData(DataFormats.FileDrop, false);
            }
            else if (e.Data.GetDataPresent(typeof(string[])))
            {
                dropped = (string[])e.Data.GetData(typeof(string[]));
            }
            if (dropped != null)
            {
                for (int i = 0; i < dropped.Length; i++)
                {
                    // Searches item text, which is the file name, against the full path. Whether a
                    // duplicate is caught depends on that match.
                    // A dropped folder is not a file to sign and is left out.
                    if (lvFilesToBeSigned.FindItemWithText(dropped[i]) == null && File.Exists(dropped[i]))
                    {
                        FileInfo fi = new FileInfo(dropped[i]);
                        ListViewItem item2add = new ListViewItem(fi.Name);
                        item2add.SubItems.Add(dropped[i]);
                        // Size is rounded up to whole KB: 1500 bytes is 1.46 KB and shows as "2
                        // KB", while an empty file shows "0 KB".
                        double size = Math.Ceiling((fi.Length / 1024.0));
                        item2add.SubItems.Add(Convert.ToString(size) + " KB");
                        lvFilesToBeSigned.Items.Add(item2add);
                    }
                }
                // With more than one file listed, viewing and verifying are turned off;
                // tsClearSignedFiles_Click turns them back on.
                if (lvFilesToBeSigned.Items.Count >1)
                {
                    tsViewDocument.Enabled = false;
                    tsVerify.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Clears both lists and the signer text, and re-enables the View and Verify buttons that a
        /// multi-file drop disabled.
        /// </summary>
        private void tsClearSignedFiles_Click(object sender, EventArgs e)
        {
            lvSignedFiles.Items.Clear();
            lvFilesToBeSigned.Items.Clear();
            txtSignerInfo.Clear();
            tsViewDocument.Enabled = true;
            tsVerify.Enabled = true;

        }

    }
}
