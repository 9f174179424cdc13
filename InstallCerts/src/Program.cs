/*
 * Installs a fixed set of CA certificate files, kept in a folder beside the executable, into the
 * local machine's Root and intermediate CA stores, and then writes an NConfig.ini settings file
 * into the system folder. Main opens a log, opens both stores for writing, loads all nine
 * certificate files, and adds each one only when its thumbprint matches a hard-coded value. It
 * then closes the stores, removes existing NConfig.ini copies, writes a new one and creates the
 * log folder that the ini points to. Any exception jumps to the single catch, which sets exit code
 * 1 and waits for a key press.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Windows.Forms;
using System.Reflection;

namespace Install_Certs
{
    class Program
    {
        static void Main(string[] args)
        {
            // AppPath starts empty and becomes the executable's folder. The log path, every
            // certificate path and the V3JavaPath value are all built from it.
            string AppPath = "";

            try
            {
                // The log file opens before any certificate work, in a logs folder beside the
                // executable that is created when it is missing.
                AppPath =   Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                Directory.CreateDirectory($@"{AppPath}\logs");
                using (TextWriter logWriter = new StreamWriter($@"{AppPath}\logs\install.log"))
                {
                    logWriter.WriteLine("[" + System.DateTime.Now.ToString() + "] " + "Beginning Installation of CA Certs and NConfig.ini...");
                    Console.WriteLine("Beginning Installation of CA Certs and NConfig.ini...");
                    // Root receives the top-level certificates and CertificateAuthority receives
                    // the intermediate ones. Which store each certificate goes to is fixed by its
                    // own if-block below.
                    X509Store RootCertStore = new X509Store(StoreName.Root,StoreLocation.LocalMachine);
                    X509Store CACertStore = new X509Store(StoreName.CertificateAuthority, StoreLocation.LocalMachine);
                    // Both stores must be opened ReadWrite before Add. If either Open throws,
                    // control reaches the catch before any certificate has been added.
                    RootCertStore.Open(OpenFlags.ReadWrite);
                    CACertStore.Open(OpenFlags.ReadWrite);
                    // All nine files are loaded before the first Add. A missing or unreadable file
                    // therefore throws before either store is changed.
                    X509Certificate2 TestCert1 = new X509Certificate2($@"{AppPath}\Valnonix CA\Valnonix Test CA 1.cer");
                    X509Certificate2 TestCert2 = new X509Certificate2($@"{AppPath}\Valnonix CA\Valnonix Test CA 2.cer");
                    X509Certificate2 TestCert3 = new X509Certificate2($@"{AppPath}\Valnonix CA\Valnonix Test CA 2-1.cer");
                    X509Certificate2 PreProdCert1 = new X509Certificate2($@"{AppPath}\Valnonix CA\Valnonix CA 1.cer");
                    X509Certificate2 PreProdCert2 = new X509Certificate2($@"{AppPath}\Valnonix CA\Valnonix CA 2.cer");
                    X509Certificate2 PreProdCert3 = new X509Certificate2($@"{AppPath}\Valnonix CA\Valnonix CA 2-1.cer");
                    X509Certificate2 PreProdCert4 = new X509Certificate2($@"{AppPath}\Valnonix CA\Valnonix CA 2-2.cer");
                    X509Certificate2 ProdCert1 = new X509Certificate2($@"{AppPath}\Valnonix CA\Valnonix CA 3.cer");
                    X509Certificate2 ProdCert2 = new X509Certificate2($@"{AppPath}\Valnonix CA\Valnonix CA 3-1.cer");
                    // Thumbprint is the certificate's SHA-1 hash as an uppercase hex string, and
                    // Equals compares it exactly, including case. When a file does not match, its
                    // certificate is skipped with no log or console line, and the install still
                    // counts as a success.
                    if (TestCert1.Thumbprint.Equals("341599E3E89A56CA51793CA2C10D64C2F19226CB"))
                    {
                        RootCertStore.Add(TestCert1);
                        logWriter.WriteLine("[" + System.DateTime.Now.ToString() + "] " + "Installed Valnonix Test CA 1 cert...");
                        Console.WriteLine("Installed Valnonix Test CA cert...");
                    }
                    if (TestCert2.Thumbprint.Equals("5CFF4654B24FCCB214046B0C97CCB667EF95F322"))
                    {
                        RootCertStore.Add(TestCert2);
                        logWriter.WriteLine("[" + System.DateTime.Now.ToString() + "] " + "Installed Valnonix Test CA 2 cert...");
                        Console.WriteLine("Installed Valnonix Test CA 2 cert...");
                    }
                    // This certificate and the other ones whose names end in -1 or -2 go to the
                    // intermediate CertificateAuthority store rather than Root.
                    if (TestCert3.Thumbprint.Equals("A4BCD24DC01FF33748BE7B479037849B43FA51E4"))
                    {
                        CACertStore.Add(TestCert3);
                        logWriter.WriteLine("[" + System.DateTime.Now.ToString() + "] " + "Installed Valnonix Test CA 2-1 cert...");
                        Console.WriteLine("Installed Valnonix Test CA 2-1 cert...");
                    }
                    if (PreProdCert1.Thumbprint.Equals("55C86F7414AC8BDD6814F4D86AF15F3710E104D0"))
                    {
                        RootCertStore.Add(PreProdCert1);
                        logWriter.WriteLine("[" + System.DateTime.Now.ToString() + "] " + "Installed Valnonix CA 1 cert...");
                        Console.WriteLine("Installed Valnonix CA cert...");
                    }
                    if (PreProdCert2.Thumbprint.Equals("0AB5C3CD7448B86D711E77A549838B87CE525F7F"))
                    {
                        RootCertStore.Add(PreProdCert2);
                        logWriter.WriteLine("[" + System.DateTime.Now.ToString() + "] " + "Installed Valnonix CA 2 cert...");
                        Console.WriteLine("Installed Valnonix CA 2 cert...");
                    }
                    if (PreProdCert3.Thumbprint.Equals("111AA9D4D2E9E3778CFF71865CF8BBE81CDF42A8"))
                    {
                        CACertStore.Add(PreProdCert3);
                        logWriter.WriteLine("[" + System.DateTime.Now.ToString() + "] " + "Installed Valnonix CA 2-1 cert...");
                        Console.WriteLine("Installed Valnonix CA 2-1 cert...");
                    }
                    if (PreProdCert4.Thumbprint.Equals("A96ED093D62678CCF01897940E0E045B4CE90B28"))
                    {
                        CACertStore.Add(PreProdCert4);
                        logWriter.WriteLine("[" + System.DateTime.Now.ToString() + "] " + "Installed Valnonix CA 2-2 cert...");
                        Console.WriteLine("Installed Valnonix CA 2-2 cert...");
                    }
                    if (ProdCert1.Thumbprint.Equals("BD2FE2FCF9C559B58DB9ACA18D8D98093BF2027C"))
                    {
                        RootCertStore.Add(ProdCert1);
                        logWriter.WriteLine("[" + System.DateTime.Now.ToString() + "] " + "Installed Valnonix CA 3 cert...");
                        Console.WriteLine("Installed Valnonix CA 3 cert...");
                    }
                    if (ProdCert2.Thumbprint.Equals("2C9EA2E5F31C0FB87EEE8C2E01AB73B03ABA442D"))
                    {
                        CACertStore.Add(ProdCert2);
                        logWriter.WriteLine("[" + System.DateTime.Now.ToString() + "] " + "Installed Valnonix CA 3-1 cert...");
                        Console.WriteLine("Installed Valnonix CA 3-1 cert...");
                    }
                    // The stores are closed once every Add has run. Nothing after this point
                    // touches them.
                    RootCertStore.Close();
                    CACertStore.Close();
                    // The SysWOW64 path is built from the WINDIR variable, while DestFilePath32
                    // comes from SpecialFolder.System. These are the two places an old NConfig.ini
                    // is removed from.
                    String SysWow64Path = System.Environment.GetEnvironmentVariable("WINDIR") + @"\SysWOW64\NConfig.ini";
                    String DestFilePath32 = System.Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\NConfig.ini";

                    // The common application data folder is used both for the ini's logLocation
                    // value and for the folder created at the end of Main.
                    string CommonAppPath = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

                    
                    // Both old copies are deleted first, so the only NConfig.ini left is the one
                    // written below, and it is written only to the System folder path.
                    if (File.Exists(DestFilePath32))
                    {
                        File.Delete(DestFilePath32);
                    }

                    if (File.Exists(SysWow64Path))
                    {
                        File.Delete(SysWow64Path);
                    }

                    // The false argument overwrites rather than appends. After the deletes above,
                    // this creates a fresh file.
                    using (TextWriter iniWriter = new StreamWriter(DestFilePath32, false))
                    {
                        // The logLocation written here is the folder created at the end of Main.
                        iniWriter.WriteLine(@"logLocation = " + CommonAppPath + @"\Valnonix Digital Signer\NDSlogs");
                        // rollover and timeout are written as fixed literals. Only logLocation and
                        // V3JavaPath depend on the machine.
                        iniWriter.WriteLine("rollover = 10");
                        // A trailing backslash is appended, so the value is the executable's
                        // folder followed by a separator.
                        iniWriter.WriteLine(@"V3JavaPath = " + AppPath + @"\");
                        iniWriter.WriteLine(@"timeout = 1");
                        iniWriter.Close();
                        logWriter.WriteLine("[" + System.DateTime.Now.ToString() + "] " + "Installed NConfig.ini to System32 folder...");
                        Console.WriteLine("Installed NConfig.ini to System folder...");

                    }
                       
                    
                Console.WriteLine("Copying required files for NDS...");
                // Path.Combine yields the same CommonApplicationData\Valnonix Digital
                // Signer\NDSlogs folder that logLocation names. CreateDirectory also makes any
                // missing parent folders and does nothing if the folder already exists.
                System.IO.Directory.CreateDirectory(System.IO.Path.Combine(CommonAppPath, "Valnonix Digital Signer", "NDSlogs"));


                }
            
            }
            catch (Exception e)
            {
                // All failures end up here: the message is printed and the exit code is 1.
                // Certificates added before the failure stay installed, and nothing is written to
                // the install log.
                Environment.ExitCode = 1;
                // Only the exception message is shown, not its type or stack trace.
                Console.WriteLine(e.Message);
                Console.WriteLine("Press any key...");
                // Console.Read blocks until input, so the error stays visible in the console
                // window before the process exits with code 1.
                Console.Read();
            }
        }
    }
}
