/*
 * Runs the main form's work-area actions, token detection and the external validation and QR
 * tools. Files enter the work-area list from the folder tree, and the context menu, toolbar
 * buttons and the view and copy handlers act on its current selection, treating paths that end in
 * .ENT as signed files. Device-change messages start the slotRetrieve background worker, which
 * probes the token slots, reports progress and records its outcome in lblTokenInfo and the
 * noTknDriver flag. btnViewTokenDetails then reads that label text to decide whether to try a
 * login. The validation and QR handlers run a Java archive from the application folder and show
 * its captured output in txtSignerInfo.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;
using Hypercoder.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Diagnostics;

namespace Valnonix.DigitalSigner
{
	/// <summary>
	/// Summary description for frmMain.
	/// </summary>
	public partial class frmMain : System.Windows.Forms.Form
	{
		/// <summary>
		/// Empties both lists and turns the view and verify buttons back on, undoing the disabling
		/// that folderTree1_AfterSelect applies when the work area holds several files or a file
		/// that is not .ENT.
		/// </summary>
		private void clearWorkAreaSignedExtractedFileDetailsAreaToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
            lvFilesToBeSigned.Items.Clear();
            lvSignedFiles.Items.Clear();
            tsViewDocument.Enabled = true;
            tsVerify.Enabled = true;
        }

		/// <summary>
		/// Copies each selected signed file into a folder the user picks, asking once per file, so
		/// selecting three files opens the folder dialog three times.
		/// </summary>
		private void copyToFolderToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			try
			{
				string sourcePath = "";
				string destinationPath = "";
				foreach(ListViewItem lvi in lvSignedFiles.SelectedItems)
				{
                    // The second column of a signed-file row holds its full source path; only the
                    // file name part is reused at the destination.
                    sourcePath = lvi.SubItems[1].Text;
					this.folderBrowserDialog1.Description = "Browse to location to copy file";
					// Cancelling the dialog stops the whole loop, so files later in the selection
					// are not copied either.
					if(this.folderBrowserDialog1.ShowDialog() == DialogResult.Cancel)
					{
						break;
					}
					destinationPath = Path.Combine(this.folderBrowserDialog1.SelectedPath,Path.GetFileName(sourcePath));
                    // An existing file at the destination is never overwritten; the user is told
                    // and the loop moves on to the next selected file.
                    if (!File.Exists(destinationPath))
                    {
                        File.Copy(sourcePath, destinationPath);
                        MessageBox.Show("File successfully copied to " + destinationPath, "Copy To Folder", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    else
                    {
                        MessageBox.Show(destinationPath + " already exists. Unable to proceed with copying.", "Copy To Folder", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
				}
			}
			catch(Exception ex)
			{
				// Any exception from a copy ends the loop, so the files after the failing one are
				// skipped.
				MessageBox.Show(ex.Message,"Copy To Folder",MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Clears only the signed-files list and leaves the work area as it is.
		/// </summary>
		private void clearToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			lvSignedFiles.Items.Clear();
		}
		
		/// <summary>
		/// Opens the single selected work-area file in its default program, extracting it first
		/// when it is a signed .ENT file.
		/// </summary>
		private void viewFileToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			// The finally block deletes, recursively, each directory listed here and ignores any
			// error while doing so.
			ArrayList arFilesToBeRemoved = new ArrayList();
			string tempOutputFolder ="";
			string tempExtractedOutputFile = "";
			// Starts at 1 so that a file that is not .ENT, which skips the extraction count, falls
			// straight through to the branch that opens it.
			int totalExtractedFile = 1;

			try
			{
				if(this.lvFilesToBeSigned.Items.Count == 0)
				{
					throw new ApplicationException("No files have been selected in the Work Area for viewing.");
				}
				if(this.lvFilesToBeSigned.SelectedItems.Count > 1)
				{
					throw new ApplicationException("More than one file has been selected in the Work Area for viewing.");
				}

				bool errorIndicator = false;

				if(this.lvFilesToBeSigned.SelectedItems[0].SubItems[1].Text.ToUpper().EndsWith(".ENT"))
				{
					this.txtSignerInfo.Clear();
					string[] toBeViewed = new string[1];
					string[] resultText = new string[1];
					string[] filePaths = new string[1];
					toBeViewed[0] = this.lvFilesToBeSigned.SelectedItems[0].SubItems[1].Text;

					// A fresh, randomly named folder under the temp path keeps this extraction
					// apart from earlier ones, so the file count taken later covers only this run.
					tempOutputFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
					Directory.CreateDirectory(tempOutputFolder);
					// Only the first entry of the returned array is used, because a single path is
					// passed in.
					resultText[0] = crypto.ExtractToFolder(toBeViewed,tempOutputFolder,1)[0];
					// The failure check below reads the result as it came back, before the
					// branches swap its marker for the user's message.
					string extractResult = resultText[0];
					// The first four markers replace only the marker words inside the result text
					// and keep the rest of it. The later markers replace the whole text with a
					// message plus the file path and show it at once.
					if(resultText[0].IndexOf("ASN.1 Decoding Fail") >= 0)
					{
						resultText[0] = resultText[0].Replace("ASN.1 Decoding Fail","File is either corrupted or not a valid signed file");
					}
					else if(resultText[0].IndexOf("Unable to retrieve DN") >= 0)
					{
						resultText[0] = resultText[0].Replace("Unable to retrieve DN","File is either corrupted or not a valid signed file");
					}
					else if(resultText[0].IndexOf("Unable to retrieve signing time") >= 0)
					{
						resultText[0] = resultText[0].Replace("Unable to retrieve signing time","File is either corrupted or not a valid signed file");
					}
					else if(resultText[0].IndexOf("Unable to retrieve original filename") >= 0)
					{
						resultText[0] = resultText[0].Replace("Unable to retrieve original filename","File is either corrupted or not a valid signed file");
					}
					else if(resultText[0].IndexOf("tempOutput") >= 0)
					{
						resultText[0] = resultText[0].Replace(resultText[0],"File is either corrupted or not a valid signed file : " + this.lvFilesToBeSigned.SelectedItems[0].SubItems[1].Text);
						string [] displayText = {resultText[0],string.Empty};
						this.txtSignerInfo.Lines = displayText;
					}
					else if(resultText[0].IndexOf("blank") >= 0)
					{
						resultText[0] = resultText[0].Replace(resultText[0],"File is either corrupted or not a valid signed file : " + this.lvFilesToBeSigned.SelectedItems[0].SubItems[1].Text);
						string [] displayText = {resultText[0],string.Empty};
						this.txtSignerInfo.Lines = displayText;
					}
					else if(resultText[0].IndexOf("filename_truncated") >= 0)
					{
						resultText[0] = resultText[0].Replace(resultText[0],"File is either corrupted or not a valid signed file : " + this.lvFilesToBeSigned.SelectedItems[0].SubItems[1].Text);
						string [] displayText = {resultText[0],string.Empty};
						this.txtSignerInfo.Lines = displayText;
					}
					else if(resultText[0].IndexOf("(V3Err) Verify Failed") >= 0)
					{
						resultText[0] = resultText[0].Replace(resultText[0],"File is either corrupted or not a valid signed file : " + this.lvFilesToBeSigned.SelectedItems[0].SubItems[1].Text);
						string [] displayText = {resultText[0],string.Empty};
						this.txtSignerInfo.Lines = displayText;
					}
					else if(resultText[0].IndexOf("(V7Err) Verify Failed") >= 0)
					{
						resultText[0] = resultText[0].Replace(resultText[0],"File is either corrupted or not a valid signed file : " + this.lvFilesToBeSigned.SelectedItems[0].SubItems[1].Text);
						string [] displayText = {resultText[0],string.Empty};
						this.txtSignerInfo.Lines = displayText;
					}
					else if(resultText[0].IndexOf("verification incomplete") >= 0)
					{
						resultText[0] = resultText[0].Replace(resultText[0],"File is either corrupted or not a valid signed file : " + this.lvFilesToBeSigned.SelectedItems[0].SubItems[1].Text);
						string [] displayText = {resultText[0],string.Empty};
						this.txtSignerInfo.Lines = displayText;
					}
					// The test uses the untouched result and requires the marker to appear after
					// its first character. When it matches, the nothing-to-open state set here
					// suppresses both the open step and the multiple-file message below.
					if(extractResult.ToUpper().IndexOf("VERIFY FAILED") > 0)
					{
						errorIndicator = true;
					}
					else
					{
						// Counts the files actually extracted: exactly one is opened with its
						// default program, more than one makes the user open them by hand, and
						// none leaves only the result text.
						filePaths = Directory.GetFiles(tempOutputFolder);
						totalExtractedFile = filePaths.Length;
						// Directory.GetFiles returns full paths, so Path.Combine with a rooted
						// second part yields filePaths[0] unchanged; with no files the path is
						// left empty.
						tempExtractedOutputFile = totalExtractedFile == 0 ? "" : Path.Combine(tempOutputFolder,filePaths[0]);
						string [] displayText = {resultText[0],string.Empty};
						this.txtSignerInfo.Lines = displayText;
					}
				}
				else
				{
					// A file that is not .ENT is opened from its own path, with no extraction.
					tempExtractedOutputFile = this.lvFilesToBeSigned.SelectedItems[0].SubItems[1].Text;
				}

				// Exactly one extracted file (or a file that is not .ENT) is handed to the shell,
				// so its registered program decides how it opens.
				if(!errorIndicator && totalExtractedFile == 1)
				{
					System.Diagnostics.Process process = new System.Diagnostics.Process();
					try
					{
                        process.StartInfo.FileName = tempExtractedOutputFile;
                        process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
                        process.Start();
                        // Close releases only this Process object; the started program keeps
                        // running.
                        process.Close();
                    }
					catch (Exception)
					{
						process.Close();
						MessageBox.Show("Unable to view selected document.","View File",MessageBoxButtons.OK,MessageBoxIcon.Asterisk);
					}
				}
				else if(!errorIndicator && totalExtractedFile > 1)
				{
					// Thrown to reuse the outer handler, which shows this text in the View File
					// message box.
					throw new ApplicationException("The signed file contains multiple files/documents. Please view these files manually.");
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message,"View File",MessageBoxButtons.OK,MessageBoxIcon.Asterisk);
			}
			//delete temp folder and its content
			finally
			{
				try
				{
					for(int i=0;i<arFilesToBeRemoved.Count;i++)
					{
						Directory.Delete((string)arFilesToBeRemoved[i],true);
					}
				}
				catch(Exception)
				{
					//do nothing
				}
			}
			// When the selected item matches none of the checks, the handler still ends here,
			// after the finally block has run.
			return;
		}

		/// <summary>
		/// Watches for device-change messages so that plugging or removing a token starts a new
		/// slot scan.
		/// </summary>
		protected override void WndProc(ref Message m) 
		{
			try
			{
				// WM_DEVICECHANGE with DBT_DEVNODES_CHANGED
				if(m.Msg == 0x0219 && (int)m.WParam == 0x0007) 
				{
					// Once a scan has found the token driver missing, later device changes no
					// longer start a scan. A RunWorkerAsync call made while a scan is still
					// running throws InvalidOperationException, which the catch below swallows.
					if (! noTknDriver)
						this.slotRetrieve.RunWorkerAsync(0);
				}
			}
			catch(Exception)
			{
				//ignore any exception thrown by the slots access.
			}

			// The base call runs for every message, including the device-change ones handled
			// above.
			base.WndProc(ref m);
		}

		/// <summary>
		/// Attempts a token login only when the last slot scan left the label reading "Token
		/// present"; other label states just show a message.
		/// </summary>
		private void btnViewTokenDetails_Click(object sender, System.EventArgs e)
		{
			
			if(lblTokenInfo.Text.StartsWith("Token present"))
			{
				//loggedIn is 1 for a successful log in
				eToken.PKCS11.Session session = eToken.PKCS11.OpenSession(this.slot, (eToken.PKCS11.CK_SESSION)(eToken.PKCS11.CKF_SERIAL_SESSION | eToken.PKCS11.CKF_RW_SESSION));
				// The session is logged out straight after the login attempt, so the returned code
				// only tests the credentials and no session stays open.
				int loginCode = session.Login(1, null);
				session.Logout();
                // Reset before the switch so that only a return code of 0 leaves loggedIn at 1;
                // every other code, including 80 for a cancelled login, leaves it at 0.
                loggedIn = 0;
                switch (loginCode)
				{
					case 0:
						MessageBox.Show("User has logged in successfully.","View Token Details",MessageBoxButtons.OK,MessageBoxIcon.Asterisk);
						loggedIn = 1;
						break;
					case 1:
						MessageBox.Show("Unable to initialize token libraries.","View Token Details",MessageBoxButtons.OK,MessageBoxIcon.Error);
						break;
					case 2:
						MessageBox.Show("Error detecting token !","View Token Details",MessageBoxButtons.OK,MessageBoxIcon.Error);
						break;
					case 3:
						MessageBox.Show("User has locked the token by entering the wrong password more than 10 times. Please contact the Valnonix Customer Service.","View Token Details",MessageBoxButtons.OK,MessageBoxIcon.Error);
						break;
					case 4:
						MessageBox.Show("User's token certificate has expired. Please contact Valnonix Customer Service.","View Token Details",MessageBoxButtons.OK,MessageBoxIcon.Error);
						break;
					case 80:
						MessageBox.Show("Login has been cancelled by user.","View Token Details",MessageBoxButtons.OK,MessageBoxIcon.Error);
						break;
					case 6:
						MessageBox.Show("User has entered an incorrect password. Please note that entering an incorrect pin too many times will lock the token.","View Token Details",MessageBoxButtons.OK,MessageBoxIcon.Asterisk);
						break;
					case 7:
						MessageBox.Show("More than one token is available. Please remove all other tokens except for the user token!","View Token Details",MessageBoxButtons.OK,MessageBoxIcon.Error);
						break;
					default:
						MessageBox.Show("Unable to detect token.","View Token Details",MessageBoxButtons.OK,MessageBoxIcon.Asterisk);
						break;
				}

				// Get the user details
				if (loggedIn == 1)
				{
					// A successful login reveals the signing button and groupBox4 and starts
					// keyStoreWorker with argument 1.
					this.tsSign.Visible = true;
					this.groupBox4.Visible = true;
				
					this.keyStoreWorker.RunWorkerAsync(1);
					GC.Collect();
				}
			}
			else if(lblTokenInfo.Text.StartsWith("More than one token"))
			{
				MessageBox.Show("Please remove all tokens except user token.","View Token Details",MessageBoxButtons.OK,MessageBoxIcon.Error);
				return;
			}
			else
			{
				MessageBox.Show("Unable to detect token. There may not be any tokens available.","View Token Details",MessageBoxButtons.OK,MessageBoxIcon.Error);
				return;
			}
		}


		/// <summary>
		/// Runs on the worker thread, so every control change goes through Invoke to reach the UI
		/// thread.
		/// </summary>
		private void slotRetrieve_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			this.tokenDetector.Invoke(new MethodInvoker(delegate() 
			{
				this.tokenDetector.Show();
			}));


            
            this.lblTokenInfo.Invoke(new MethodInvoker(delegate()
            {
                lblTokenInfo.Text = "Scanning for tokens...";
            
            }));

			this.tokenDetector.Invoke(new MethodInvoker(delegate() 
			{
				this.tokenDetector.Visible = true;
			}));

			// Progress steps 10, 20, 40 and later 80, with the sleeps between them, total about
			// four seconds of scanning display. ProgressChanged divides each step by ten before
			// setting tokenDetector.
			slotRetrieve.ReportProgress(10);
			System.Threading.Thread.Sleep(2000);
			slotRetrieve.ReportProgress(20);
			Thread.Sleep(1000);
			slotRetrieve.ReportProgress(40);

			eToken.PKCS11.Slot[] slots = null;

			try
			{
				//Initialize digital signer token library.
				eToken.PKCS11.Initialize("etoken.dll");
				// Passing true requests only slots with a token present, so the length below
				// counts inserted tokens.
				slots = eToken.PKCS11.GetSlotList(true);
				// A driver that cannot be loaded throws above, and reading Length throws when
				// slots is null; either marks the token driver as missing.
				int totalTokens = slots.Length;
				// noTknDriver is shared with WndProc: true stops device-change rescans and selects
				// the install-drivers message below.
				noTknDriver = false;
			}
			catch(Exception)
			{
				noTknDriver = true;
				
				this.btnViewTokenDetails.Invoke(new MethodInvoker(delegate() 
				{
					this.btnViewTokenDetails.Enabled = false;
				}));
			}

			if (!noTknDriver)
			{
                // The details button stays disabled unless exactly one token is found.
                btnViewTokenDetails.Invoke(new MethodInvoker(delegate () { this.btnViewTokenDetails.Enabled = false; }));

                slotRetrieve.ReportProgress(80);
                System.Threading.Thread.Sleep(1000);
                // Two or more tokens leave the details button disabled and set a label that starts
                // with "More than one token", which btnViewTokenDetails checks for.
                if (slots.Length > 1) //need to warn user if more than 1 token is inserted.
                {
                    tokenDetector.Invoke(new MethodInvoker(delegate ()
                    {

                        this.tokenDetector.Visible = false;
                    }));
                    lblTokenInfo.Invoke(new MethodInvoker(delegate ()
                    {
                        lblTokenInfo.Text = "More than one token has been detected. Please remove all tokens except user token.";
                    }));

                    slotRetrieve.ReportProgress(80);
                    MessageBox.Show("Please remove all tokens except user token.", "User Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                }
                else if (slots.Length == 1)
                {
                    btnViewTokenDetails.Invoke(new MethodInvoker(delegate ()
                    {
                        btnViewTokenDetails.Enabled = true;
                    }));
                    this.tokenDetector.Invoke(new MethodInvoker(delegate ()
                    {

                        this.tokenDetector.Visible = false;
                    }));
                    lblTokenInfo.Invoke(new MethodInvoker(delegate ()
                    {
                        // btnViewTokenDetails tests for this exact prefix before attempting a
                        // login.
                        this.lblTokenInfo.Text = "Token present";
                    }));

                    slotRetrieve.ReportProgress(80);
                }
                else
                {
                    tokenDetector.Invoke(new MethodInvoker(delegate ()
                    {

                        this.tokenDetector.Visible = false;
                    }));
                    lblTokenInfo.Invoke(new MethodInvoker(delegate ()
                    {
                        lblTokenInfo.Text = "No Token Detected.";
                    }));

                    slotRetrieve.ReportProgress(80);
                    // Setting notify_once_only to zero happens only when no token is present.
                    this.notify_once_only = 0; //reset
                }

                // Each scan that finds the driver clears the shown user and certificate expiry,
                // whatever the number of tokens, so a later login has to fill them in again.
                this.txtLoggedInUser.Invoke(new MethodInvoker(delegate ()
                {
                    this.txtLoggedInUser.Text = "NA";
                }));

                this.lblCertExpiry.Invoke(new MethodInvoker(delegate ()
                {
                    this.lblCertExpiry.Text = "NA";
                }));


            }
			else
			{
				tokenDetector.Invoke(new MethodInvoker(delegate() 
				{	
					this.tokenDetector.Visible = false;
				}));

				lblTokenInfo.Invoke(new MethodInvoker(delegate() 
				{	
					this.lblTokenInfo.Text = "Please install token drivers before attempting to sign documents or access token information.";
				}));
				
				slotRetrieve.ReportProgress(80);

				
				this.txtLoggedInUser.Invoke(new MethodInvoker(delegate() 
				{	
					this.txtLoggedInUser.Text = "NA";
				}));

				
				this.lblCertExpiry.Invoke(new MethodInvoker(delegate() 
				{	
					this.lblCertExpiry.Text = "NA";
				}));
			}

            //otherwise won't enable the sign file.
            signFileToolStripMenuItem.Enabled = true;
            

        }

		/// <summary>
		/// Maps the worker's 0 to 100 percent scale onto tokenDetector by dividing by ten, so 40
		/// becomes 4.
		/// </summary>
		private void slotRetrieve_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			tokenDetector.Value = e.ProgressPercentage / 10;
		}

		/// <summary>
		/// Hides the detector once the worker has finished, including when DoWork ended with an
		/// exception.
		/// </summary>
		private void slotRetrieve_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			this.tokenDetector.Invoke(new MethodInvoker(delegate() 
			{	
				this.tokenDetector.Visible = false;
			}));
		}

		/// <summary>
		/// Special root nodes switch the right pane to fileList2, zip nodes are added to the work
		/// area, and any other node shows fileList1.
		/// </summary>
		private void folderTree1_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			string selectedPath = folderTree1.SelectedNode.FilePath;
			
			if(folderTree1.SelectedNode.Text.ToUpper().Equals("MY COMPUTER") || folderTree1.SelectedNode.Text.ToUpper().Equals("MY NETWORK PLACES") )
			{
				this.fileList1.Hide();
				this.fileList2.Show();
			}
			else if(folderTree1.SelectedNode.Text.ToUpper().Contains(".ZIP"))
			{
				// A node is added only when its path ends in .zip, the file exists and its text
				// has no ":)".
				if(System.IO.Path.GetExtension(selectedPath).ToUpper().Equals(".ZIP") && System.IO.File.Exists(selectedPath) &&  folderTree1.SelectedNode.Text.IndexOf(":)") < 0 )
				{
					// The row's first column is the file name, taken from the text after the last
					// backslash of the path.
					ListViewItem newItem = new ListViewItem(folderTree1.SelectedNode.FilePath.Substring(folderTree1.SelectedNode.FilePath.LastIndexOf("\\") + 1));
					ListViewItem itemExisted = null ;

					if(lvFilesToBeSigned.Items.Count>0)
					{
						for(int i=0;i<lvFilesToBeSigned.Items.Count ;i++)
						{
							ListViewItem addedFiles = lvFilesToBeSigned.Items[i];

							// A duplicate needs both the same name and the same full path; the
							// same file name in another folder is added as a new row.
							if(addedFiles.Text == newItem.Text && addedFiles.SubItems[1].Text == folderTree1.SelectedNode.FilePath )
							{
								itemExisted = addedFiles;
								break;
							}
						}
					}
					if(itemExisted == null)
					{
						newItem.SubItems.Add(folderTree1.SelectedNode.FilePath);

						FileInfo fileInfo = new FileInfo(selectedPath);
						// Size is rounded up to whole kilobytes: 1500 bytes gives 1500/1024 =
						// 1.46, shown as "2 KB", and an empty file shows "0 KB".
						double fileSize = System.Math.Ceiling(fileInfo.Length/1024.0d);

						newItem.SubItems.Add(Convert.ToString(fileSize) + " KB");
						lvFilesToBeSigned.Items.Add(newItem);

						// The added path has already passed the .zip extension test, so this check
						// disables verify for the new row.
						if(!newItem.SubItems[1].Text.ToUpper().EndsWith(".ENT"))
						{
							this.tsVerify.Enabled = false;
						}

						// With two or more rows in the work area, view and verify stay off until
						// the work area is cleared.
						if(this.lvFilesToBeSigned.Items.Count>1)
						{
							this.tsViewDocument.Enabled = false;
							this.tsVerify.Enabled = false;
						}
						
					}
				}
			}
			else 
			{
				this.fileList1.Show();
			}
		}

		/// <summary>
		/// Sets every menu item back to enabled first, then narrows the set according to how many
		/// work-area rows are selected.
		/// </summary>
		private void ctxMenuSign_Opened(object sender, System.EventArgs e)
		{
			//to ensure the menu items are in its normal state
			this.extractToolStripMenuItem.Enabled = true;
			this.signFileToolStripMenuItem.Enabled = true;
			this.viewFileToolStripMenuItem.Enabled = true;
			this.viewSigToolStripMenuItem.Enabled = true;
			this.removeSelectedItemsToolStripMenuItem.Enabled = true;
			this.clearWorkAreaSignedExtractedFileDetailsAreaToolStripMenuItem.Enabled = true;


			// An empty work area disables the whole context menu instead of its single items.
			if(this.lvFilesToBeSigned.Items.Count == 0)
			{
				this.ctxMenuSign.Enabled = false;
				return;
			}

			this.ctxMenuSign.Enabled = true;

			//More than one files have been selected. For view file and view Signature, only one file is permitted to be 
			//viewed at one times
			if(this.lvFilesToBeSigned.SelectedItems.Count > 1)
			{
				viewFileToolStripMenuItem.Enabled = false;
				viewSigToolStripMenuItem.Enabled = false;
			}
				//Only one files have been selected. Disable all sign/content extraction menu items if the file
				//is not an ENT file
			else if(this.lvFilesToBeSigned.SelectedItems.Count == 1)
			{
				ListViewItem selected = this.lvFilesToBeSigned.SelectedItems[0];

				// View Signature applies only to .ENT rows, while View File works for any single
				// row.
				if(selected.SubItems[1].Text.ToUpper().EndsWith(".ENT"))
				{
					viewFileToolStripMenuItem.Enabled = true;
					viewSigToolStripMenuItem.Enabled = true;
				}
				else
				{
					viewFileToolStripMenuItem.Enabled = true;
					viewSigToolStripMenuItem.Enabled = false;				
				}
			}
			else if(this.lvFilesToBeSigned.SelectedItems.Count == 0)
			{
				extractToolStripMenuItem.Enabled = true;
				signFileToolStripMenuItem.Enabled = true;
				viewFileToolStripMenuItem.Enabled = false;
				viewSigToolStripMenuItem.Enabled = false;
				removeSelectedItemsToolStripMenuItem.Enabled = true;
				clearWorkAreaSignedExtractedFileDetailsAreaToolStripMenuItem.Enabled = true;
			}
		}

		/// <summary>
		/// Acts only when exactly one row is selected; other selection counts leave the toolbar
		/// buttons as they were.
		/// </summary>
		private void lvFilesToBeSigned_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(this.lvFilesToBeSigned.SelectedItems.Count == 1)
			{
				ListViewItem selected = this.lvFilesToBeSigned.SelectedItems[0];

				if(selected.SubItems[1].Text.ToUpper().EndsWith(".ENT"))
				{
					this.tsVerify.Enabled = true;
					this.tsViewDocument.Enabled = true;
				}
				else
				{
					this.tsVerify.Enabled = false;
					this.tsViewDocument.Enabled = true;
				}
			}
		}

		private void lvFilesToBeSigned_Leave(object sender, System.EventArgs e)
		{
			// Drops the selection whenever the list loses focus.
			lvFilesToBeSigned.SelectedItems.Clear();
		}

		private void label3_Click(object sender, System.EventArgs e)
		{
		
		}

		private void lblCertExpiry_Click(object sender, System.EventArgs e)
		{
		
		}

		private void tokenDetector_Click(object sender, System.EventArgs e)
		{
		
		}

		private void lblTokenInfo_Click(object sender, System.EventArgs e)
		{
		
		}

		private void label1_Click(object sender, System.EventArgs e)
		{
		
		}

		private void groupBox4_Enter(object sender, System.EventArgs e)
		{
		
		}

		private void txtSignerInfo_TextChanged(object sender, System.EventArgs e)
		{
		
		}

		private void lvSignedFiles_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		
		}

		private void txtLoggedInUser_TextChanged(object sender, System.EventArgs e)
		{
		
		}

		private void lvSignedFiles_SelectedIndexChanged_1(object sender, System.EventArgs e)
		{
		
		}

		private void fileList1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		
		}

		private void panel7_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
		
		}

		private void panel9_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
		
		}

		private void folderBrowserDialog1_HelpRequest(object sender, System.EventArgs e)
		{
		
		}

		/// <summary>
		/// Quotes one argument so that Windows command-line parsing reads it back unchanged.
		/// Backslashes before a quote are doubled and the quote gets escaped, so a\"b becomes
		/// a\\\"b. Trailing backslashes are doubled so they do not escape the closing quote, so
		/// C:\dir\ becomes "C:\dir\\". A null value gives "".
		/// </summary>
		private static string QuoteProcessArgument(string value)
		{
			value = value ?? string.Empty;
			value = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
			value = Regex.Replace(value, @"(\\+)$", @"$1$1");
			return "\"" + value + "\"";
		}

		/// <summary>
		/// Validates 1 to 10 selected work-area files against a PDF chosen by the user, passing all
		/// of them to one Java run.
		/// </summary>
		private void tsPDFApproval_Click(object sender, EventArgs e)
		{
            try
            {
                if (this.lvFilesToBeSigned.Items.Count == 0)
                {
                    throw new ApplicationException("No files have been selected in the Work Area for validation with Approval Letter");
                }
                if (this.lvFilesToBeSigned.SelectedItems.Count > 10)
                {
                    throw new ApplicationException("More than 10 files have been selected in the Work Area for validation with Approval Letter. Please select 10 or less files for validation.");
                }
                this.txtSignerInfo.Clear();

                // Checked after the text box is cleared, so a run with rows present but none
                // selected still empties the signer info.
                if (this.lvFilesToBeSigned.SelectedItems.Count == 0)
                {
                    throw new ApplicationException("No files have been selected in the Work Area for validation with Approval Letter.");
                }

                MessageBox.Show("Please select the list of approved plans for CORENET X submission in the next Window.", "Verifying with list of approved plans", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                OpenFileDialog openFileDialog = new OpenFileDialog();
                
                openFileDialog.Filter = "PDF (*.pdf)|*.pdf";
                openFileDialog.FilterIndex = 1;
                openFileDialog.Multiselect = false;
                openFileDialog.Title = "Select List of approved plans";
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                string filepath = openFileDialog.FileName;
                // The log4j configuration path and the jar path are wrapped in literal quotes
                // without QuoteProcessArgument, while the user paths go through it.
                string log = @"-Dlog4j.configurationFile=""" + AppContext.BaseDirectory+"log4j2.xml" + @"""";
                string output = "";
                // The chosen PDF is the first argument after the jar, and the selected files
                // follow in selection order, for example "list.pdf" "a.ent" "b.ent" for two files.
                string arguments = log + @" -jar """+AppContext.BaseDirectory+"annex_validation.jar"+"\" " + QuoteProcessArgument(filepath);
                int index = 0;

                // Append file name selected to arugment
                for (var i = 0; i < this.lvFilesToBeSigned.SelectedItems.Count; i++)
                {
                    arguments = string.Concat(arguments, " " + QuoteProcessArgument(lvFilesToBeSigned.SelectedItems[i].SubItems[1].Text));
                    index++;
                }

               
                // Run process in using JavaJar file
                try
                {
                    txtSignerInfo.Text = "Processing " + index.ToString() + " file(s) for validation";
                    System.Diagnostics.Process process = new System.Diagnostics.Process();
                    process.StartInfo = new ProcessStartInfo("java", arguments);
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.WorkingDirectory = AppContext.BaseDirectory;
                    process.Start();
                    
                    // Standard output is read to the end before WaitForExit, so the child cannot
                    // block on a full output pipe while this thread waits for it to exit.
                    string processOutput = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    // Only the text after the first occurrence of the configuration warning line
                    // is kept, and its leading line breaks are trimmed. If that line is missing,
                    // indexing the second part throws and the catch shows Generic Error(1).
                    string[] outputParts = processOutput.Split(new string[] { "## Invalid configuration in yaml file, masking functionality will be disabled." }, System.StringSplitOptions.None);
                    outputParts[1] = outputParts[1].TrimStart(new char[] { '\r', '\n' });
                     output = output + outputParts[1] + Environment.NewLine;
                    txtSignerInfo.Text = "";
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Generic Error(1): " + ex.Message, "Validate with List of Approved plans", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                // Runs after both success and failure, so an error leaves the text box empty
                // instead of showing the processing notice.
                txtSignerInfo.Text = output;
                }else
                {
                    MessageBox.Show("No List of Approved plans selected. Validation cancelled.", "Validate with List of Approved plans", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Generic Error(2): " + ex.Message, "Validate with List of Approved plans", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Sets visibility and enabled state together, so the QR button is shown exactly when it
        /// can be used.
        /// </summary>
        public void toggleTsHashnQR(bool turnOn)
        {
            this.tsHashnQRGen.Enabled = turnOn;
            this.tsHashnQRGen.Visible = turnOn;
        }
        /// <summary>
        /// Reports only the Enabled flag, which toggleTsHashnQR keeps in step with Visible.
        /// </summary>
        public bool isTsHashnQREnabled()
        {
            return tsHashnQRGen.Enabled;
        }

        /// <summary>
        /// Runs the Java archive once per selected file with a QR argument, collecting each file's
        /// result into one text block.
        /// </summary>
        private void tsHashnQRGen_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.lvFilesToBeSigned.Items.Count == 0)
                {
                    throw new ApplicationException("No files have been selected in the Work Area for QR code Generation");
                }
                if (this.lvFilesToBeSigned.SelectedItems.Count > 10)
                {
                    throw new ApplicationException("More than 10 files have been selected in the Work Area for QR code Generation. Please select 10 or less files for for QR code Generation.");
                }
                this.txtSignerInfo.Clear();

                if (this.lvFilesToBeSigned.SelectedItems.Count == 0)
                {
                    throw new ApplicationException("No files have been selected in the Work Area for QR code Generation.");
                }
                string log = @"-Dlog4j.configurationFile=""" + AppContext.BaseDirectory + "log4j2.xml" + @"""";
                string output = "";
                for (int i = 0; i < this.lvFilesToBeSigned.SelectedItems.Count; i++)
                {
                    try
                    {
                        txtSignerInfo.Text = "Generating QR code for file "+(i + 1) + "/" + this.lvFilesToBeSigned.SelectedItems.Count;
                        // QR comes before the file path, and each run receives a single quoted
                        // path.
                        string arguments = log + @" -jar """ + AppContext.BaseDirectory + "annex_validation.jar" + "\" QR" + " " + QuoteProcessArgument(this.lvFilesToBeSigned.SelectedItems[i].SubItems[1].Text);
                        System.Diagnostics.Process process = new System.Diagnostics.Process();
                        process.StartInfo = new ProcessStartInfo("java", arguments);
                        process.StartInfo.RedirectStandardOutput = true;
                        process.StartInfo.UseShellExecute = false;
                        process.StartInfo.CreateNoWindow = true;
                        process.StartInfo.WorkingDirectory = AppContext.BaseDirectory;
                        process.Start();

                        // As in the validation handler, the output is read fully before waiting,
                        // and the text after the warning line is taken as the result.
                        string processOutput = process.StandardOutput.ReadToEnd();
                        process.WaitForExit();
                        string[] outputParts = processOutput.Split(new string[] { "## Invalid configuration in yaml file, masking functionality will be disabled." }, System.StringSplitOptions.None);
                        outputParts[1] = outputParts[1].TrimStart(new char[] { '\r', '\n' });
                        // Each entry is prefixed "[File n] ", with n counting from 1. A successful
                        // entry adds no line break of its own, while error entries below end with
                        // one.
                        output = output + "[File "+(i+1)+"] " + outputParts[1];
                        txtSignerInfo.Text = "";
                    }
                    catch (Exception ex)
                    {
                        // A failure is recorded for that file only, and the loop goes on with the
                        // remaining selected files.
                        output = output + "[File " + (i + 1) + "] " + this.lvFilesToBeSigned.SelectedItems[i].SubItems[1].Text +" encountered error during QR generation. ["+ ex.Message+"]" + Environment.NewLine;
                    }
                }
                txtSignerInfo.Text = output;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "QR Generation Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
