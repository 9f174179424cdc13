/*
 * Event handlers for a form that queues files in a work area list, signs them with crypto.Sign and
 * verifies one signed file with crypto.Verify. A double-click in the file browser adds a row to
 * lvFilesToBeSigned: name, full path in sub-item 1, and size in KB. The sign handlers read the
 * path from each row and write the signed output under a random temporary folder. The output is
 * then moved to a destination picked by the saved folder mode, and each moved file is listed in
 * lvSignedFiles. Verify output goes into txtSignerInfo after known error phrases are rewritten.
 * The tsVerify and tsViewDocument buttons are switched on or off from the row count and whether
 * rows end in ".ent".
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Valnonix.DigitalSigner.Properties;
namespace Valnonix.DigitalSigner
{
	/// <summary>
	/// Summary description for frmMain.
	/// </summary>
	public partial class frmMain : System.Windows.Forms.Form
	{

		#region "Methods"
		
		#region "Events"
		/// <summary>
		/// Adds the first selected browser entry to the work area unless it lies inside a zip file,
		/// its text contains ":)", or a row with the same name and path already exists.
		/// </summary>
		private void fileList1_DoubleClick(object sender, System.EventArgs e)
		{
            // Uses an empty string when nothing is selected, so the zip test below still runs
            // without a null path.
            string my_full_path = fileList1.SelectedItems.Count > 0 ? fileList1.SelectedItems[0].FilePath : "";
            bool insideZip = false;
            // Upper-casing makes the test case-insensitive; it matches paths that continue past a
            // zip segment, such as C:\a\b.zip\doc.txt.
            if (my_full_path.ToUpper().Contains(".ZIP\\"))
            {
                // Cuts the path just after ".zip". For C:\a\b.zip\doc.txt, IndexOf finds ".ZIP\"
                // at 6, and 6+4 gives 10, so Substring(0,10) yields C:\a\b.zip.
                my_full_path = my_full_path.Substring(0, my_full_path.ToUpper().IndexOf(".ZIP\\") + 4);
                // File.Exists is false for directories, so only an actual zip file on disk blocks
                // the add.
                if (System.IO.File.Exists(my_full_path))
                {
                    insideZip = true;

                }
            }
            if (insideZip)
            {
                MessageBox.Show("Attempting to add a file within a zip file. User is required to unzip the file first.", "Double-Click file",MessageBoxButtons.OK,MessageBoxIcon.Asterisk);
                return;
            }

			// Requires a selection, and skips any entry whose display text contains ":)".
			if (fileList1.SelectedItems.Count>0 && fileList1.SelectedItems[0].Text.IndexOf(":)")<0)
			{
				// The row text is the part after the last backslash; with no backslash,
				// LastIndexOf returns -1 and +1 gives 0, so the whole path is kept.
				ListViewItem item1 = new ListViewItem(fileList1.SelectedItems[0].FilePath.Substring(fileList1.SelectedItems[0].FilePath.LastIndexOf("\\")+1));
								
				ListViewItem existingItem = null;

				if (lvFilesToBeSigned.Items.Count > 0)
				{
					// A duplicate must match both the name and the full path, so same-named files
					// from different folders can both be queued.
					for (int i = 0; i < lvFilesToBeSigned.Items.Count; i++)
					{
						ListViewItem li = lvFilesToBeSigned.Items[i];
						if (li.Text == item1.Text && li.SubItems[1].Text == fileList1.SelectedItems[0].FilePath)
						{
							existingItem = li;
							break;
						}
					}
				}				
				if (existingItem==null)
				{
					item1.SubItems.Add(fileList1.SelectedItems[0].FilePath);
					
					// Rounds the size up to whole kilobytes: 1 byte gives 1 KB, 1025 bytes gives 2
					// KB, and 0 bytes gives 0 KB.
					double fileSize=Math.Ceiling((fileList1.SelectedItems[0].FileSize)/1024.0);
					item1.SubItems.Add(Convert.ToString(fileSize) + " KB");
									
					lvFilesToBeSigned.Items.Add(item1);

					// Verify only applies to .ent files, so adding any other file disables it;
					// adding an .ent file does not re-enable it here.
					if (!(item1.SubItems[1].Text.ToUpper()).EndsWith(".ENT"))
					{
						tsVerify.Enabled = false;
					}
					// View and verify act on a single file, so both are disabled once two or more
					// rows are queued.
					if(lvFilesToBeSigned.Items.Count>1)
					{
						tsViewDocument.Enabled=false;
						tsVerify.Enabled = false;
					}
				}
			}
		}
		#region "Refresh Folder tree and list view button event"
		/// <summary>
		/// Refreshes by disposing the folder tree and building a new one, then reselects the
		/// previous folder if it still exists.
		/// </summary>
		private void tsRefresh_Click(object sender, System.EventArgs e)
		{
			// Both paths are read before disposal because the old control is gone afterwards; a
			// node must be selected here.
			string selFullPath = folderTree1.SelectedNode.FullPath;
            string selFilePath = folderTree1.SelectedNode.FilePath;
			panel8.Controls.Remove(this.folderTree1);
			this.folderTree1.Dispose();

			// The settings below copy the tree's layout so the new control docks and looks like
			// the old one; AfterSelect must be reattached because the new instance has no
			// subscribers.
			this.folderTree1 = new Hypercoder.Windows.Forms.FolderTree();

			this.folderTree1.BackColor = System.Drawing.SystemColors.Window;
			this.folderTree1.Cursor = System.Windows.Forms.Cursors.Default;
			this.folderTree1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.folderTree1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.folderTree1.ForeColor = System.Drawing.SystemColors.WindowText;
			this.folderTree1.HideSelection = false;
			this.folderTree1.LineColor = System.Drawing.Color.White;
			this.folderTree1.Location = new System.Drawing.Point(0, 0);
			this.folderTree1.Name = "folderTree1";
			this.folderTree1.Size = new System.Drawing.Size(313, 278);
			this.folderTree1.TabIndex = 0;
			this.folderTree1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.folderTree1_AfterSelect);

			this.panel8.Controls.Add(this.folderTree1);
			this.folderTree1.Focus();
			// Reselects only when the saved folder still exists on disk; otherwise the new tree
			// keeps its default selection.
			if (System.IO.Directory.Exists(selFilePath))
			{
				this.folderTree1.SelectNodeFromFullPath(selFullPath);
			}
            // fileList1 keeps its own tree reference and must be pointed at the new instance
            // rather than the disposed one.
            this.fileList1.FolderTree = this.folderTree1;
			this.fileList1.Refresh();
		}
		#endregion
		
		private void tsExit_Click(object sender, System.EventArgs e)
		{
			Application.Exit();
		}

		private void tsAbout_Click(object sender, System.EventArgs e)
		{
			frmAbout frmabout = new frmAbout();
			frmabout.ShowDialog();
		}

		#region "Sign Button Event"
		/// <summary>
		/// Signs every row in the work area, not just the selected ones, with one crypto.Sign call
		/// that takes the input and temporary output path arrays together. Results go to temporary
		/// paths first and are moved to their final paths only if the result string holds no
		/// failure marker.
		/// </summary>
		private void tsSign_Click(object sender, System.EventArgs e)
		{			
			//get desitination folder
			string custom_dest_folder = Settings.Default.outputFolderPath;
			// Mode 1 asks for a folder on each run, mode 2 writes to an "ent" subfolder beside
			// each source, and mode 3 uses the saved outputFolderPath; any other value builds no
			// paths and makes no Sign call.
			int mode = Settings.Default.folderMode;
			string tempfolder="";
			
			try
			{
				// Token driver absence is checked first, so nothing is created on disk when
				// drivers are missing.
				if (noTknDriver)
				{
					throw new Exception("Please install token drivers before attempting to sign documents or access token information."); 
				}
				if (lvFilesToBeSigned.Items.Count==0)
				{
					throw new Exception("No files have been selected in the Work Area for signing.");
				}
				string folderName="";
				string[] inputFile, tmp_outputFile, outputFile; 
				
				inputFile= new string[lvFilesToBeSigned.Items.Count];
				outputFile= new string[lvFilesToBeSigned.Items.Count];					
				tmp_outputFile= new string[lvFilesToBeSigned.Items.Count];
				string result="", outputFolder="";
				//create temp folder for signing
				tempfolder=System.IO.Path.Combine(System.IO.Path.GetTempPath(),System.IO.Path.GetRandomFileName());
				System.IO.Directory.CreateDirectory(tempfolder);

				// Source paths come from sub-item 1 of each row, the full path stored on
				// double-click.
				for (int i=0;i<inputFile.Length;i++)					
				{
					inputFile[i]=lvFilesToBeSigned.Items[i].SubItems[1].Text;							
				}

				if (mode == 1) //folder selection mode
				{
					folderBrowserDialog1.Description = "Browse and select a destination folder for the signed file(s).";
					if (this.folderBrowserDialog1.ShowDialog()==DialogResult.Cancel)
					{
						throw new Exception("A folder must be specified for files(s) to be signed.");
					}
					folderName = folderBrowserDialog1.SelectedPath;
					for (int i=0;i<inputFile.Length;i++)					
					{
						// Each file gets its own random subfolder, so sources with the same name
						// from different folders do not collide in the temporary area.
						outputFolder = System.IO.Path.Combine(tempfolder, System.IO.Path.GetRandomFileName()); 
						System.IO.Directory.CreateDirectory(outputFolder);	
						int indexstart=inputFile[i].LastIndexOf(@"\")+1; 					
						// Trims a trailing backslash so the join below does not double it; a drive
						// root D:\ becomes D:, giving D:\report.pdf.ent.
						if (folderName.EndsWith("\\"))
						{
							folderName= folderName.Substring(0,folderName.Length-1);
						}
						// The output name is the full source name plus ".ent", so report.pdf
						// becomes report.pdf.ent.
						tmp_outputFile[i] = inputFile[i].Substring(indexstart,inputFile[i].Length-indexstart) + ".ent";
						outputFile[i] = folderName + "\\" + tmp_outputFile[i];
						tmp_outputFile[i] = outputFolder + "\\" + tmp_outputFile[i];
					}
					result = crypto.Sign(inputFile, tmp_outputFile, 1);
					this.Focus();
				}
				else if (mode == 2) //same folder as source
				{
					for (int i=0;i<inputFile.Length;i++)
					{
						outputFolder = System.IO.Path.Combine(tempfolder, System.IO.Path.GetRandomFileName()); 
						System.IO.Directory.CreateDirectory(outputFolder);
						// For C:\docs\a.txt the final path becomes C:\docs\ent\a.txt.ent; the ent
						// folder is created later only if it is missing.
						folderName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(inputFile[i]),"ent"); 
						int indexstart = inputFile[i].LastIndexOf(@"\")+1;
						tmp_outputFile[i] = inputFile[i].Substring(indexstart,inputFile[i].Length-indexstart) + ".ent";
						outputFile[i] = folderName+"\\"+ tmp_outputFile[i];
						tmp_outputFile[i] = outputFolder + "\\" + tmp_outputFile[i];
					}
					result = crypto.Sign(inputFile, tmp_outputFile, 1);
					this.Focus();
				}
				else if (mode == 3) //custom folder destination
				{
					for (int i=0;i<inputFile.Length;i++)
					{
						outputFolder = System.IO.Path.Combine(tempfolder, System.IO.Path.GetRandomFileName()); 
						System.IO.Directory.CreateDirectory(outputFolder);
						// folderName is set here, but mode 3 builds its final path from
						// custom_dest_folder instead.
						folderName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(inputFile[i]),"ent"); 
						int indexstart = inputFile[i].LastIndexOf(@"\")+1;
						tmp_outputFile[i] = inputFile[i].Substring(indexstart,inputFile[i].Length-indexstart) + ".ent";
						// Only the first pass can trim the path; after that, the saved value no
						// longer ends in a backslash.
						if(custom_dest_folder.EndsWith("\\"))
						{
							custom_dest_folder= custom_dest_folder.Substring(0,custom_dest_folder.Length-1);
						}
						outputFile[i] = custom_dest_folder + "\\" + tmp_outputFile[i];
						tmp_outputFile[i] = outputFolder + "\\" + tmp_outputFile[i];
					}
					result = crypto.Sign(inputFile, tmp_outputFile, 1);
					this.Focus();
				}
				// Looks for either failure marker in any letter case; if one is found, no file is
				// moved or listed, and the temporary output is discarded in finally.
				if (result.ToUpper().IndexOf("SIGN FAILED") <0 && result.ToUpper().IndexOf("SIGNTOFOLDER FAILED") <0)
				{
					for (int i=0;i<outputFile.Length;i++)
					{
						// When the target exists, only a Yes answer overwrites it. No or Cancel
						// skip that file, whose signed copy is then removed with the temp folder,
						// and the loop goes on.
						if (System.IO.File.Exists(outputFile[i]))
						{
								if (MessageBox.Show(outputFile[i]+" already exists. Would you like to overwrite the file ?","Sign",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Question)==DialogResult.Yes)
								{
									// File.Move throws when the destination exists, so the old
									// file is deleted first.
									System.IO.File.Delete(outputFile[i]);
									System.IO.File.Move(tmp_outputFile[i], outputFile[i]); 
						
									// add to signed files list view
									System.IO.FileInfo fi_signedFile = new System.IO.FileInfo(outputFile[i]);
									ListViewItem liSignedFile = new ListViewItem
										(System.IO.Path.GetFileName(outputFile[i]));
									liSignedFile.SubItems.Add(outputFile[i]);
									// Signed-file rows hold name, full path, creation time and
									// size rounded up to KB, in that order.
									liSignedFile.SubItems.Add(fi_signedFile.CreationTime.ToString("dd MMM yyyy HH:mm"));
									double fileSize=Math.Ceiling((fi_signedFile.Length)/1024.0);
									liSignedFile.SubItems.Add(Convert.ToString(fileSize) + " KB");
									lvSignedFiles.Items.Add(liSignedFile);
								}
						}
						else
						{
							// Clears the info area before each move to a new path.
							txtSignerInfo.Clear();
							// Destination folders are created only when needed: the per-source ent
							// folder in mode 2 and the saved folder in mode 3; mode 1 uses the
							// folder chosen in the dialog.
							if (mode == 2 && !System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(outputFile[i])))
							{
								System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(outputFile[i]));
							}
							else if (mode == 3 && !System.IO.Directory.Exists(custom_dest_folder))
							{
								System.IO.Directory.CreateDirectory(custom_dest_folder);
							}
							System.IO.File.Move(tmp_outputFile[i], outputFile[i]); 
					
							// add to signed files list view
							System.IO.FileInfo fi_signedFile = new System.IO.FileInfo(outputFile[i]);
							ListViewItem liSignedFile = new ListViewItem
								(System.IO.Path.GetFileName(outputFile[i]));
							liSignedFile.SubItems.Add(outputFile[i]);
							liSignedFile.SubItems.Add(fi_signedFile.CreationTime.ToString("dd MMM yyyy HH:mm"));
							double fileSize=Math.Ceiling((fi_signedFile.Length)/1024.0);
							liSignedFile.SubItems.Add(Convert.ToString(fileSize) + " KB");
							lvSignedFiles.Items.Add(liSignedFile);
						}						
					}
					// Runs once after all files are handled, and only on the success path.
					show_notification_once();
				}

            }
			catch(Exception ex)
			{
				// A cancelled folder dialog is silent; the match is on exact message text, so the
				// thrown string and this one must stay identical.
				if (ex.Message != "A folder must be specified for files(s) to be signed.")
				{
					MessageBox.Show(ex.Message,"Sign",MessageBoxButtons.OK,MessageBoxIcon.Asterisk);
				}
				return;
			}
			finally
			{
				try
				{
					// tempfolder is still empty if an exception occurs before it is assigned;
					// delete errors are swallowed so cleanup cannot replace the shown result.
					if (tempfolder != "")
					{
						//delete temp folder
						System.IO.Directory.Delete(tempfolder, true);
					}
				}
				catch(Exception)
				{}
			}
   
		}
		/// <summary>
		/// notify_once_only makes this run only on the first successful signing per form instance;
		/// it starts keyStoreWorker with argument 1 and shows a red bold reminder in the info area.
		/// </summary>
		private void show_notification_once() 
		{
			if (notify_once_only == 0)
			{
                keyStoreWorker.RunWorkerAsync(1);
                GC.Collect();
				notify_once_only++;
				txtSignerInfo.Font = new Font(this.Font, FontStyle.Bold);
				txtSignerInfo.ForeColor = Color.Red;
				txtSignerInfo.Text = " Please make sure that you are signing the file locally (ie. Desktop, My Document). Do not sign over the network drive. ";
			}
		}
		#endregion
		#region "Removing files to to be signed from list"

		/// <summary>
		/// Removes the selected rows, then recomputes which toolbar items are enabled.
		/// </summary>
		private void tsRemovefromList_Click(object sender, System.EventArgs e)
		{
			if (lvFilesToBeSigned.Items.Count>0 && lvFilesToBeSigned.SelectedItems.Count>0)
			{
				foreach(ListViewItem li in lvFilesToBeSigned.SelectedItems)
				{
					lvFilesToBeSigned.Items.Remove(li);
				}
				//If there is more than one file, dis/enabled menu items
				if(lvFilesToBeSigned.Items.Count<=1)
				{
					tsViewDocument.Enabled=true;
					viewFileToolStripMenuItem.Enabled = true;
					if (lvFilesToBeSigned.Items.Count>0)
					{
						if (((lvFilesToBeSigned.Items[0]).SubItems[1].Text.ToUpper()).EndsWith(".ENT"))
						{
							tsVerify.Enabled = true;
						}
					}
					else
					{
						tsVerify.Enabled = true;
					}

				}
	
			}
			else
			{
				MessageBox.Show("No files have been selected in the Work Area for removal.","Remove",MessageBoxButtons.OK,MessageBoxIcon.Asterisk);
			}
		}
		#endregion
		#region "Clearing Work Area(FilesToBeSigned & Signed Files Lists) and Information Area Buttons"
		/// <summary>
		/// Empties both lists and the info area; with nothing queued, view and verify are enabled
		/// again.
		/// </summary>
		private void tsClearedSignedFiles_Click(object sender, System.EventArgs e)
		{
			lvFilesToBeSigned.Items.Clear();
			lvSignedFiles.Items.Clear();
			txtSignerInfo.Clear();
			
			tsViewDocument.Enabled=true;
			tsVerify.Enabled = true;
		}

		private void tsClearInfoArea_Click(object sender, System.EventArgs e)
		{
			txtSignerInfo.Clear();
		
		}
		#endregion
		#region "Verify Button Event"
		/// <summary>
		/// Verifies exactly one selected row; zero or several selections raise messages shown by
		/// the catch.
		/// </summary>
		private void tsVerify_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (lvFilesToBeSigned.SelectedItems.Count==0)
				{
					throw new Exception("No files have been selected in the Work Area for verification.");
				}
				if (lvFilesToBeSigned.SelectedItems.Count>1)
				{
					throw new Exception("More than one file has been selected in the Work Area for verification.");
				}
				txtSignerInfo.Clear();

				//string[] to store input
				string[] parameter_in = new string[1] {
						lvFilesToBeSigned.SelectedItems[0].SubItems[1].Text
					};
				//retrieve info from verify and store in string array
				string[] resultString = crypto.Verify(parameter_in);
				if (resultString[0].IndexOf("ASN.1 Decoding Fail") >= 0)
				{
					resultString[0] = resultString[0].Replace("ASN.1 Decoding Fail", "File is either <corrupted> or not a valid signed file");
				}
				else if (resultString[0].IndexOf("Unable to retrieve DN") >= 0)
				{
					resultString[0] = resultString[0].Replace("Unable to retrieve DN", "File is either <corrupted> or not a valid signed file");
				}
				else if (resultString[0].IndexOf("Unable to retrieve signing time") >= 0)
				{
					resultString[0] = resultString[0].Replace("Unable to retrieve signing time", "File is either <corrupted> or not a valid signed file");
				}
				else if (resultString[0].IndexOf("Unable to retrieve original filename") >= 0)
				{
					resultString[0] = resultString[0].Replace("Unable to retrieve original filename", "File is either <corrupted> or not a valid signed file");
				}
				else if(resultString[0].IndexOf("tempOutput") >= 0)
				{
					resultString[0] = "This File is <Corrupted> :" + lvFilesToBeSigned.SelectedItems[0].SubItems[1].Text ;
				}
				else if(resultString[0].IndexOf("blank") >= 0)
				{
					resultString[0] = "This File is <Corrupted> :" + lvFilesToBeSigned.SelectedItems[0].SubItems[1].Text ;
				}
				else if(resultString[0].IndexOf("filename_truncated") >= 0)
				{
					resultString[0] = "This File is <Corrupted> :" + lvFilesToBeSigned.SelectedItems[0].SubItems[1].Text ;
				}
				else if(resultString[0].IndexOf("(V3Err) Verify Failed") >= 0)
				{
					resultString[0] = "This File is <Corrupted> :" + lvFilesToBeSigned.SelectedItems[0].SubItems[1].Text ;
				}
				else if(resultString[0].IndexOf("(V7Err) Verify Failed") >= 0)
				{
					resultString[0] = "This File is <Corrupted> :" + lvFilesToBeSigned.SelectedItems[0].SubItems[1].Text ;
				}
				else if(resultString[0].IndexOf("verification incomplete") >= 0)
				{
					resultString[0] = "This File is <Corrupted> :" + lvFilesToBeSigned.SelectedItems[0].SubItems[1].Text ;
				}
				//set txtSignerInfo based on string array from verify method
				txtSignerInfo.Lines = resultString;
				// Red marks only the corrupted notice; the first four rewrites do not contain this
				// prefix, so they show in black.
				if (resultString[0].IndexOf("This File is <Corrupted> :") >= 0)
				{
					txtSignerInfo.ForeColor = Color.Red;
				}
				else
				{
					txtSignerInfo.ForeColor = Color.Black;
				}

			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message,"Verify",MessageBoxButtons.OK,MessageBoxIcon.Asterisk);
			}
		}
		#endregion
		#region"Save and Copy Info Buttons Code"
		private void tsSelectAll_Click(object sender, System.EventArgs e)
		{
			// Focus comes first so the selection is visible in the text box.
			txtSignerInfo.Focus();
			txtSignerInfo.SelectAll();
		}


		private void tsCopy_Click(object sender, System.EventArgs e)
		{
			// Copies only highlighted text; without a selection, a message is shown instead.
			if (txtSignerInfo.SelectionLength > 0)
			{
				Clipboard.SetText(txtSignerInfo.SelectedText);
			}
			else
			{
				MessageBox.Show("Please highlight text before saving to file.","Copy",MessageBoxButtons.OK,MessageBoxIcon.Asterisk);
			}
		}
		//save text to file
		private void tsSaveInfoAreaData_Click(object sender, System.EventArgs e)
		{
			// Writes only the highlighted text, not the whole info area; StreamWriter replaces any
			// existing file, and finally closes it even if Write throws.
			if (txtSignerInfo.SelectionLength > 0)
			{
				if (saveFileDialog1.ShowDialog() == DialogResult.OK)
				{
					System.IO.TextWriter file = new System.IO.StreamWriter(saveFileDialog1.FileName);
					try
					{
						file.Write(txtSignerInfo.SelectedText);
					}
					finally
					{
						file.Close();
					}
				}
			}
			else
			{
				MessageBox.Show("Please highlight text before saving to file.","Save Information Area",MessageBoxButtons.OK,MessageBoxIcon.Asterisk);
			}
		}
		#endregion
		#endregion
		#region "Toolbar and Menu Button - Events"
		/// <summary>
		/// Same sign flow as tsSign_Click with these differences: no empty-list check,
		/// case-sensitive failure markers, no trailing-backslash trim in mode 1, no info-area
		/// clearing, and no refocus. With an empty list the arrays are empty and Sign is still
		/// called.
		/// </summary>
		private void signFileToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			//get desitination folder
			string custom_dest_folder = Settings.Default.outputFolderPath;
			int mode = Settings.Default.folderMode;
			string tempfolder="";
			
			try
			{
				if (noTknDriver)
				{
					throw new Exception("Please install token drivers before attempting to sign documents or access token information."); 
				}
				string folderName="";
				string[] inputFile, tmp_outputFile, outputFile; 
				inputFile= new string[lvFilesToBeSigned.Items.Count];
				outputFile= new string[lvFilesToBeSigned.Items.Count];					
				tmp_outputFile= new string[lvFilesToBeSigned.Items.Count];
				string result="", outputFolder="";
				//create temp folder for signing
				tempfolder=System.IO.Path.Combine(System.IO.Path.GetTempPath(),System.IO.Path.GetRandomFileName());
				System.IO.Directory.CreateDirectory(tempfolder);
				for (int i=0;i<inputFile.Length;i++)					
				{
					inputFile[i]=lvFilesToBeSigned.Items[i].SubItems[1].Text;							
				}
				if (mode == 1) //folder selection mode
				{
					folderBrowserDialog1.Description = "Browse and select a destination folder for the signed file(s).";
					if (this.folderBrowserDialog1.ShowDialog()==DialogResult.Cancel)
					{
						throw new Exception("A folder must be specified for files(s) to be signed.");
					}
					folderName = folderBrowserDialog1.SelectedPath;
					for (int i=0;i<inputFile.Length;i++)					
					{
						outputFolder = System.IO.Path.Combine(tempfolder, System.IO.Path.GetRandomFileName()); 
						System.IO.Directory.CreateDirectory(outputFolder);	
						int indexstart=inputFile[i].LastIndexOf(@"\")+1; 					
						tmp_outputFile[i] = inputFile[i].Substring(indexstart,inputFile[i].Length-indexstart) + ".ent";
						outputFile[i] = folderName + @"\" + tmp_outputFile[i];
						tmp_outputFile[i] = outputFolder + @"\" + tmp_outputFile[i];
					}
					result = crypto.Sign(inputFile, tmp_outputFile, 1);
				}
				else if (mode == 2) //same folder as source
				{
					for (int i=0;i<inputFile.Length;i++)
					{
						outputFolder = System.IO.Path.Combine(tempfolder, System.IO.Path.GetRandomFileName()); 
						System.IO.Directory.CreateDirectory(outputFolder);
						folderName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(inputFile[i]),"ent"); 
						int indexstart = inputFile[i].LastIndexOf(@"\")+1;
						tmp_outputFile[i] = inputFile[i].Substring(indexstart,inputFile[i].Length-indexstart) + ".ent";
						outputFile[i] = folderName+@"\"+ tmp_outputFile[i];
						tmp_outputFile[i] = outputFolder + @"\" + tmp_outputFile[i];

					}
					result = crypto.Sign(inputFile, tmp_outputFile, 1);
				}
				else if (mode == 3) //custom folder destination
				{
					for (int i=0;i<inputFile.Length;i++)
					{
						outputFolder = System.IO.Path.Combine(tempfolder, System.IO.Path.GetRandomFileName()); 
						System.IO.Directory.CreateDirectory(outputFolder);
						folderName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(inputFile[i]),"ent"); 
						int indexstart = inputFile[i].LastIndexOf(@"\")+1;
						tmp_outputFile[i] = inputFile[i].Substring(indexstart,inputFile[i].Length-indexstart) + ".ent";
						if(custom_dest_folder.EndsWith(@"\"))
						{
							custom_dest_folder= custom_dest_folder.Substring(0,custom_dest_folder.Length-1);
						}
						outputFile[i] = custom_dest_folder + @"\" + tmp_outputFile[i];
						tmp_outputFile[i] = outputFolder + @"\" + tmp_outputFile[i];
					}
					result = crypto.Sign(inputFile, tmp_outputFile, 1);
				}
				// Matches the failure markers only in this exact letter case, unlike the toolbar
				// handler.
				if (result.IndexOf("Sign Failed") <0 && result.IndexOf("SignToFolder Failed") <0)
				{
					for (int i=0;i<outputFile.Length;i++)
					{
						if (System.IO.File.Exists(outputFile[i]))
						{
							if (MessageBox.Show(outputFile[i]+" already exists. Would you like to overwrite the file ?","Sign",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Question)==DialogResult.Yes)
							{
								System.IO.File.Delete(outputFile[i]);
								System.IO.File.Move(tmp_outputFile[i], outputFile[i]); 
						
								// add to signed files list view
								System.IO.FileInfo fi_signedFile = new System.IO.FileInfo(outputFile[i]);
								ListViewItem liSignedFile = new ListViewItem
									(System.IO.Path.GetFileName(outputFile[i]));
								liSignedFile.SubItems.Add(outputFile[i]);
								liSignedFile.SubItems.Add(fi_signedFile.CreationTime.ToString("dd MMM yyyy HH:mm"));
								double fileSize=Math.Ceiling((fi_signedFile.Length)/1024.0);
								liSignedFile.SubItems.Add(Convert.ToString(fileSize) + " KB");
								lvSignedFiles.Items.Add(liSignedFile);
							}
						}
						else
						{
							
							if (mode == 2 && !System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(outputFile[i])))
							{
								System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(outputFile[i]));
							}
							else if (mode == 3 && !System.IO.Directory.Exists(custom_dest_folder))
							{
								System.IO.Directory.CreateDirectory(custom_dest_folder);
							}		
							System.IO.File.Move(tmp_outputFile[i], outputFile[i]); 
					
							// add to signed files list view
							System.IO.FileInfo fi_signedFile = new System.IO.FileInfo(outputFile[i]);
							ListViewItem liSignedFile = new ListViewItem
								(System.IO.Path.GetFileName(outputFile[i]));
							liSignedFile.SubItems.Add(outputFile[i]);
							liSignedFile.SubItems.Add(fi_signedFile.CreationTime.ToString("dd MMM yyyy HH:mm"));
							double fileSize=Math.Ceiling((fi_signedFile.Length)/1024.0);
							liSignedFile.SubItems.Add(Convert.ToString(fileSize) + " KB");
							lvSignedFiles.Items.Add(liSignedFile);
						}						
					}
					show_notification_once();
				}
			}
			catch(Exception ex)
			{
				// Must match the message thrown above exactly for a cancelled dialog to stay
				// silent.
				if (ex.Message != "A folder must be specified for files(s) to be signed.")
				{
					MessageBox.Show(ex.Message,"Sign",MessageBoxButtons.OK,MessageBoxIcon.Asterisk);
				}
				return;
			}
			finally
			{
				try
				{
					// Removes the temporary folder and everything signed into it that was not
					// moved out.
					if (tempfolder != "")
					{
						System.IO.Directory.Delete(tempfolder, true);
					}
				}
				catch(Exception)
				{}
			}
		}

		/// <summary>
		/// Passes 1 to the preference form when the token label starts with "Token present", else
		/// 0, and shows it modally with this form as owner.
		/// </summary>
		private void tsPreference_Click(object sender, System.EventArgs e)
		{
			frmPreference frmpref;
			if((lblTokenInfo.Text).StartsWith("Token present"))
			{
				frmpref = new frmPreference(1);
			}
			else
			{
				frmpref = new frmPreference(0);
			}
			
			frmpref.ShowDialog(this);
		}

		/// <summary>
		/// Same verification as tsVerify_Click, except the rewritten phrases lack angle brackets,
		/// the info area is not cleared first, and errors show under a different title.
		/// </summary>
		private void viewSigToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (lvFilesToBeSigned.SelectedItems.Count==0)
				{
					throw new Exception("No files have been selected in the Work Area for verification.");
				}
				if (lvFilesToBeSigned.SelectedItems.Count>1)
				{
					throw new Exception("More than one file has been selected in the Work Area for verification.");
				}
				//string[] to store input
				string[] parameter_in = new string[1];
				parameter_in[0] = lvFilesToBeSigned.SelectedItems[0].SubItems[1].Text;
				//retrieve info from verify and store in string array
				string[] resultString = crypto.Verify(parameter_in);
				if (resultString[0].IndexOf("ASN.1 Decoding Fail") >= 0)
				{
					resultString[0] = resultString[0].Replace("ASN.1 Decoding Fail", "File is either corrupted or not a valid signed file");
				}
				else if (resultString[0].IndexOf("Unable to retrieve DN") >= 0)
				{
					resultString[0] = resultString[0].Replace("Unable to retrieve DN", "File is either corrupted or not a valid signed file");
				}
				else if (resultString[0].IndexOf("Unable to retrieve signing time") >= 0)
				{
					resultString[0] = resultString[0].Replace("Unable to retrieve signing time", "File is either corrupted or not a valid signed file");
				}
				else if (resultString[0].IndexOf("Unable to retrieve original filename") >= 0)
				{
					resultString[0] = resultString[0].Replace("Unable to retrieve original filename", "File is either corrupted or not a valid signed file");
				}
				else if(resultString[0].IndexOf("tempOutput") >= 0)
				{
					resultString[0] = "This File is <Corrupted> :" + lvFilesToBeSigned.SelectedItems[0].SubItems[1].Text ;
				}
				else if(resultString[0].IndexOf("blank") >= 0)
				{
					resultString[0] = "This File is <Corrupted> :" + lvFilesToBeSigned.SelectedItems[0].SubItems[1].Text ;
				}
				else if(resultString[0].IndexOf("filename_truncated") >= 0)
				{
					resultString[0] = "This File is <Corrupted> :" + lvFilesToBeSigned.SelectedItems[0].SubItems[1].Text ;
				}
				else if(resultString[0].IndexOf("(V3Err) Verify Failed") >= 0)
				{
					resultString[0] = "This File is <Corrupted> :" + lvFilesToBeSigned.SelectedItems[0].SubItems[1].Text ;
				}
				else if(resultString[0].IndexOf("(V7Err) Verify Failed") >= 0)
				{
					resultString[0] = "This File is <Corrupted> :" + lvFilesToBeSigned.SelectedItems[0].SubItems[1].Text ;
				}
				else if(resultString[0].IndexOf("verification incomplete") >= 0)
				{
					resultString[0] = "This File is <Corrupted> :" + lvFilesToBeSigned.SelectedItems[0].SubItems[1].Text ;
				}
				//set txtSignerInfo based on string array from verify method
				txtSignerInfo.Lines = resultString;
				if (resultString[0].IndexOf("This File is <Corrupted> :") >= 0)
				{
					txtSignerInfo.ForeColor = Color.Red;
				}
				else
				{
					txtSignerInfo.ForeColor = Color.Black;
				}

			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message,"Verify Signature",MessageBoxButtons.OK,MessageBoxIcon.Asterisk);
			}
		}
		#endregion
		#endregion
	}
}
