/*
 * Event handlers for the main form that turn entries in the lvFilesToBeSigned work area into files
 * on disk, plus handlers for help, refreshing the folder tree and removing work-area entries.
 * Viewing and both extract handlers pass a work-area path to crypto.ExtractToFolder with a fresh
 * random temp folder as the target. They look for known marker phrases in the returned text and
 * replace them with user messages. Files are then either opened through the shell or moved to a
 * destination chosen by the folderMode setting, and each moved file is added to lvSignedFiles. The
 * shared txtSignerInfo box collects the result lines and turns red when a line carries the
 * "<Corrupted>" keyword.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.IO;
using System.Windows.Forms;
using Hypercoder.Windows.Forms;

namespace Valnonix.DigitalSigner
{
    public partial class frmMain : System.Windows.Forms.Form
    {
		/// <summary>
		/// Shows the one selected Work Area file. A .ENT package is first unpacked into its own
		/// temp folder and its signer text is shown. Any other file is opened as it is through its
		/// shell association. The no-selection and multi-selection messages thrown here are shown
		/// by the outer catch.
		/// </summary>
		private void tsViewDocument_Click(object sender, System.EventArgs e)
		{
            ArrayList tempDirectoryList = new ArrayList();
			string strViewFile = "";
			string tempDirCreated = "";
			// Set only when the unmodified result reports a verify failure; it suppresses both the
			// launch and the multiple-files message further down.
			bool errorOccured = false;
			string[] files;
			// Starts at 1 so that a plain file, which never has a folder counted, still passes the
			// single-file test before launch.
			int numPages = 1;

			try
			{
				if (lvFilesToBeSigned.SelectedItems.Count==0)
				{
					throw new Exception("No files have been selected in the Work Area for viewing.");
				}
				else if (lvFilesToBeSigned.SelectedItems.Count>1)
				{
					throw new Exception("More than one file has been selected in the Work Area for viewing.");
				}
				else
				{
					// SubItems[1] holds the file's path. ToUpper makes the extension test ignore
					// case, so "a.ent" and "A.Ent" both take the package branch.
					if(lvFilesToBeSigned.SelectedItems[0].SubItems[1].Text.ToUpper().EndsWith(".ENT"))
					{
						txtSignerInfo.Clear();

						// ExtractToFolder takes an array of paths and returns an array of results;
						// with one path passed, only element 0 is read.
						string[] filesToExtractZip = new string[1];
						string[] result = new string[1];

						filesToExtractZip[0]=lvFilesToBeSigned.SelectedItems[0].SubItems[1].Text;
						tempDirCreated = (Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
						Directory.CreateDirectory(tempDirCreated);

						result[0] = crypto.ExtractToFolder(filesToExtractZip, tempDirCreated,1)[0];
						// The failure check below reads the result as it came back, before the
						// branches swap its marker for the user's message.
						string extractResult = result[0];

						// Only the first marker found is handled, so the order of this chain
						// matters. The first four branches swap just the marker phrase and keep
						// the rest of the text. The later branches replace the whole text with a
						// fixed message that names the file, and write it to the box at once.
						if (result[0].IndexOf("ASN.1 Decoding Fail")>=0)
							result[0] = result[0].Replace("ASN.1 Decoding Fail","File is either corrupted or not a valid signed file");
						else if (result[0].IndexOf("Unable to retrieve DN") >= 0)
							result[0] = result[0].Replace("Unable to retrieve DN","File is either corrupted or not a valid signed file");
						else if (result[0].IndexOf("Unable to retrieve signing time") >= 0)
							result[0] = result[0].Replace("Unable to retrieve signing time","File is either corrupted or not a valid signed file");
						else if (result[0].IndexOf("Unable to retrieve original filename") >= 0)
							result[0] = result[0].Replace("Unable to retrieve original filename","File is either corrupted or not a valid signed file");
						else if (result[0].IndexOf("tempOutput")>=0)
						{
							// Passing the whole string as the old value replaces everything: "x
							// tempOutput y" becomes "File is either corrupted or not a valid
							// signed file : C:\d\a.ent". The box is filled here because a
							// verify-failure result skips the fill in the else branch below.
							result[0] = result[0].Replace(result[0],"File is either corrupted or not a valid signed file : " + lvFilesToBeSigned.SelectedItems[0].SubItems[1].Text);
							txtSignerInfo.Lines=new string[2]{result[0],string.Empty};
						}
						else if (result[0].IndexOf("blank")>=0)
						{
							result[0] = result[0].Replace(result[0],"File is either corrupted or not a valid signed file : " + lvFilesToBeSigned.SelectedItems[0].SubItems[1].Text);
							txtSignerInfo.Lines=new string[2]{result[0],string.Empty};
						}
						else if (result[0].IndexOf("filename_truncated")>=0)
						{
							result[0] = result[0].Replace(result[0],"File is either corrupted or not a valid signed file : " + lvFilesToBeSigned.SelectedItems[0].SubItems[1].Text);
							txtSignerInfo.Lines=new string[2]{result[0],string.Empty};
						}
						else if (result[0].IndexOf("(V3Err) Verify Failed")>=0)
						{
							result[0] = result[0].Replace(result[0],"File is either corrupted or not a valid signed file : " + lvFilesToBeSigned.SelectedItems[0].SubItems[1].Text);
							txtSignerInfo.Lines=new string[2]{result[0],string.Empty};
						}
						else if (result[0].IndexOf("(V7Err) Verify Failed") >= 0)
						{
							result[0] = result[0].Replace(result[0],"File is either corrupted or not a valid signed file : " + lvFilesToBeSigned.SelectedItems[0].SubItems[1].Text);
							txtSignerInfo.Lines=new string[2]{result[0],string.Empty};
						}
						else if (result[0].IndexOf("verification incomplete") >= 0)
						{
							result[0] = result[0].Replace(result[0],"File is either corrupted or not a valid signed file : " + lvFilesToBeSigned.SelectedItems[0].SubItems[1].Text);
							txtSignerInfo.Lines=new string[2]{result[0],string.Empty};
						}

						// Upper-casing the saved text catches the marker in any case; "(V3Err)
						// Verify Failed" becomes "(V3ERR) VERIFY FAILED" with the phrase at index
						// 8. A "verification incomplete" result does not contain this phrase, so
						// it falls to the else branch, and its files are counted and may be
						// opened.
						if(extractResult.ToUpper().IndexOf("VERIFY FAILED")>0)
						{
							errorOccured = true;
						}
						else
						{
							// GetFiles returns full paths, and Path.Combine returns its second
							// argument when that argument is rooted. So strViewFile ends up being
							// the file's own full path. An empty folder gives no pages, and only
							// the result text is shown.
							files = System.IO.Directory.GetFiles(tempDirCreated);
							// The count steers the step below: 1 launches the file, more than 1
							// throws the multiple-files message, and 0 does neither.
							numPages = files.Length;
							strViewFile = numPages == 0 ? "" : Path.Combine(tempDirCreated, files[0]);

							txtSignerInfo.Lines=new string[2]{result[0],string.Empty};
						}
					}
					else
					{
						strViewFile = lvFilesToBeSigned.SelectedItems[0].SubItems[1].Text;
					}//if

					// A plain file always reaches this launch because numPages was never changed.
					// A package reaches it only when it produced exactly one file.
					if (!errorOccured && numPages == 1)
					{
						Process p = new Process();

						// This inner catch reports a failed launch with its own wording instead of
						// letting the raw exception text reach the outer catch.
						try
						{
							p.StartInfo.FileName = strViewFile;
							p.StartInfo.WindowStyle=ProcessWindowStyle.Normal;
							p.Start();
							// The process object is released once the launch is done; the
							// started program goes on.
							p.Dispose();
						}
						catch (Exception)
						{
							p.Dispose();
							MessageBox.Show("Unable to view selected document.","View File",MessageBoxButtons.OK,MessageBoxIcon.Asterisk);
						}
					}
					else
					{
						if (!errorOccured && numPages > 1)
						{
							// Thrown so the outer catch shows the text in the same "View File" box
							// as the selection errors.
							throw new Exception("The signed file contains multiple files/documents. Please view these files manually.");
						}
					}
				}//else
			}//try
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message,"View File",MessageBoxButtons.OK,MessageBoxIcon.Asterisk);
			}
			finally
			{
				// Any cleanup error is swallowed so that a failed delete never shows a second
				// message after the one already given.
				try
				{
					for (int numItems = 0; numItems < tempDirectoryList.Count; numItems++)
					{
						Directory.Delete((string)tempDirectoryList[numItems], true);
					}
				} 
				catch (Exception) { }
			}//finally
		}

		private void tsHelp_Click(object sender, System.EventArgs e)
		{
            frmHelp showhelp = new frmHelp();
			// ShowDialog is modal, so the main form waits until the help window closes.
			showhelp.ShowDialog();
		}

        /// <summary>
        /// Extracts every work-area entry, not just the selected ones, in two passes. All files are
        /// first unpacked into temp folders and their results classified. Then the unpacked files
        /// are moved to their destinations, with a prompt before overwriting. It does the same as
        /// tsExtract_Click except that it passes 0 rather than 1 to ExtractToFolder, and its first
        /// four messages have no angle brackets.
        /// </summary>
        private void extractToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Both settings are read once per click. folderMode 1 asks the user for one folder, 2
            // uses an "_ent" folder beside each source file, and 3 uses the stored
            // outputFolderPath.
            string foldermodepath = Properties.Settings.Default.outputFolderPath;
            int foldermode = Properties.Settings.Default.folderMode;
            ArrayList tempDirectoryList = new ArrayList();
            ArrayList verifyResult = new ArrayList();

            // Counts files whose result matched a marker branch; the else-if chain adds at most 1
            // per file.
            int counter = 0;
            // This list and tempDirectoryList are appended together, and only for files that did
            // not fail, so the same index always names the same file in both.
            ArrayList outputDirDirectoryList = new ArrayList();

            try
            {
                // The test is on all items rather than the selection, because every entry is
                // extracted.
                if (lvFilesToBeSigned.Items.Count == 0)
                {
                    throw new Exception("No files have been selected in the Work Area for extraction");
                }
                else
                {
                    txtSignerInfo.Clear();

                    // These three arrays run in parallel, indexed by each entry's position in the
                    // list.
                    string[] filesToExtract = new string[lvFilesToBeSigned.Items.Count];
                    string[] outputPath = new string[lvFilesToBeSigned.Items.Count];
                    string[] result = new string[lvFilesToBeSigned.Items.Count];
                    bool errorOccured = false;
                    string folderpath = "";
                    string tempDirCreated = "";
                    for (int i = 0; i < filesToExtract.Length; i++)
                    {
                        filesToExtract[i] = lvFilesToBeSigned.Items[i].SubItems[1].Text;
                    }
                    
                    // In mode 1 the folder is picked once, before the loop, and used for every
                    // file. Cancelling throws a message that the catch below deliberately does not
                    // show.
                    if (foldermode == 1)
                    {
                        folderBrowserDialog1.Description = "Browse and select a destination folder for the extracted signed file(s).";
                        if (folderBrowserDialog1.ShowDialog() == DialogResult.Cancel)
                        {
                            throw new Exception("A folder must be specified for files(s) to be extracted.");
                        }
                        else
                        {
                            folderpath = folderBrowserDialog1.SelectedPath;
                        }
                    }

                    for (int j = 0; j < filesToExtract.Length; j++)
                    {
                        // Each file gets its own random temp folder, so two packages holding files
                        // with the same name do not collide before they are moved.
                        tempDirCreated = (Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
                        Directory.CreateDirectory(tempDirCreated);

                        if (foldermode == 1)
                        {
                            outputPath[j] = folderpath;
                        }
                        else if (foldermode == 2)
                        {
                            // For example, "C:\docs\a.ent" gives "C:\docs\_ent". The folder is
                            // only created later, when the first file is moved into it.
                            folderpath = (Path.Combine(Path.GetDirectoryName(filesToExtract[j]), "_ent"));
                            outputPath[j] = folderpath;
                        }
                        else if (foldermode == 3)
                        {
                            // A folderMode outside 1 to 3 leaves outputPath[j] null. Path.Combine
                            // then throws ArgumentNullException at the move step, and the outer
                            // catch shows that message.
                            outputPath[j] = foldermodepath;
                        }

                        string[] filesToExtractZip2 = new string[] { filesToExtract[j] };
                        result[j] = crypto.ExtractToFolder(filesToExtractZip2, tempDirCreated, 0)[0];
                        // The failure check below reads the result as it came back, before the
                        // branches swap its marker for the user's message.
                        string extractResult = result[j];

                        // The else-if order makes each file count once. The "(V7Err)" branch takes
                        // the marker in parentheses, and the later "V7Err" branch only sees
                        // results where it appears without them.
                        if (result[j].IndexOf("ASN.1 Decoding Fail") >= 0)
                        {
                            result[j] = result[j].Replace("ASN.1 Decoding Fail", "File is either corrupted or not a valid signed file");
                            counter = counter + 1;
                        }
                        else if (result[j].IndexOf("Unable to retrieve DN") >= 0)
                        {
                            result[j] = result[j].Replace("Unable to retrieve DN", "File is either corrupted or not a valid signed file");
                            counter = counter + 1;
                        }
                        else if (result[j].IndexOf("Unable to retrieve signing time") >= 0)
                        {
                            result[j] = result[j].Replace("Unable to retrieve signing time", "File is either corrupted or not a valid signed file");
                            counter = counter + 1;
                        }
                        else if (result[j].IndexOf("Unable to retrieve original filename") >= 0)
                        {
                            result[j] = result[j].Replace("Unable to retrieve original filename", "File is either corrupted or not a valid signed file");
                            counter = counter + 1;
                        }
                        else if (result[j].IndexOf("tempOutput") >= 0)
                        {
                            // The result is replaced outright with a line such as "This File is
                            // <Corrupted> :C:\docs\a.ent". The keyword in this line is what later
                            // turns the box red.
                            result[j] = "This File is <Corrupted> :" + filesToExtract[j];
                            counter = counter + 1;

                        }
                        else if (result[j].IndexOf("blank") >= 0)
                        {
                            result[j] = "This File is <Corrupted> :" + filesToExtract[j];
                            counter = counter + 1;
                        }
                        else if (result[j].IndexOf("filename_truncated") >= 0)
                        {
                            result[j] = "This File is <Corrupted> :" + filesToExtract[j];
                            counter = counter + 1;
                        }
                        else if (result[j].IndexOf("(V3Err) Verify Failed") >= 0)
                        {
                            result[j] = "This File is <Corrupted> :" + filesToExtract[j];
                            counter = counter + 1;
                        }
                        else if (result[j].IndexOf("(V3Err) ExtractToFolder Failed") >= 0)
                        {
                            result[j] = "This File is <Corrupted> :" + filesToExtract[j];
                            counter = counter + 1;
                        }
                        else if (result[j].IndexOf("(V7Err)") >= 0)
                        {
                            result[j] = "This File is <Corrupted> :" + filesToExtract[j];
                            counter = counter + 1;
                        }

                        else if (result[j].IndexOf("V7Err") >= 0)
                        {
                            result[j] = "This File is <Corrupted> :" + filesToExtract[j];
                            counter = counter + 1;
                        }
                        else if (result[j].IndexOf("verification incomplete") >= 0)
                        {
                            result[j] = "This File is <Corrupted> :" + filesToExtract[j];
                            counter = counter + 1;
                        }
                        // Each result is followed by a blank line, so every file gives two lines
                        // in the final listing.
                        verifyResult.Add(result[j]);
                        verifyResult.Add(string.Empty);
                        // The test runs on the saved original text; "(V3Err) ExtractToFolder
                        // Failed" upper-cases to a string with "EXTRACTTOFOLDER FAILED" at index
                        // 8. A failed file is kept out of both lists, so none of its output is
                        // moved.
                        if (extractResult.ToUpper().IndexOf("EXTRACTTOFOLDER FAILED") > 0 || extractResult.ToUpper().IndexOf("VERIFY FAILED") > 0 || extractResult.ToUpper().IndexOf("VERIFICATION INCOMPLETE") > 0)
                        {
                            errorOccured = true;
                        }
                        else
                        {
                            tempDirectoryList.Add(tempDirCreated);
                            outputDirDirectoryList.Add(outputPath[j]);
                        }
                    }

                    // With no failure, both lists hold one entry per file, which lets outputPath
                    // be indexed by the same position as tempDirectoryList.
                    if (!errorOccured)
                    {
                        for (int iC = 0; iC < filesToExtract.Length; iC++)
                        {
                            DirectoryInfo dirFiles = new DirectoryInfo((string)tempDirectoryList[iC]);
                            foreach (FileInfo file in dirFiles.GetFiles())
                            {
                                string targetPath = Path.Combine(outputPath[iC], file.Name);
                                // File.Move does not overwrite an existing file, so Yes deletes
                                // the target first. No and Cancel both skip only this file; Cancel
                                // does not stop the rest. A skipped file stays in its temp folder
                                // until the finally block removes it.
                                if (System.IO.File.Exists(targetPath))
                                {
                                    switch (MessageBox.Show(targetPath + " already exists. Would you like to overwrite the file ?", "Sign", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question))
                                    {
                                        case DialogResult.Yes:
                                            {
                                                // The size is read while the file still sits at its
                                                // temp path, before the move.
                                                double curFileSize = file.Length;
                                                System.IO.File.Delete(targetPath);
                                                System.IO.File.Move(file.FullName, targetPath);
                                                ListViewItem newItem = new ListViewItem(Path.GetFileName(targetPath));
                                                newItem.SubItems.Add(targetPath);
                                                newItem.SubItems.Add("Refer to Signer Information for signing times !");
                                             
                                                // Sizes round up to whole kilobytes: 1500 bytes
                                                // gives "2 KB", 1024 gives "1 KB" and an empty file
                                                // gives "0 KB".
                                                newItem.SubItems.Add(Convert.ToString(Math.Ceiling(curFileSize / 1024)) + " KB");											
												lvSignedFiles.Items.Add(newItem);

                                                break;
                                            }
                                        case DialogResult.Cancel:
                                            {
                                                break;
                                            }
                                        case DialogResult.No:
                                            {
                                                break;
                                            }
                                    }
                                }
                                else
                                {
                                    double curFileSize = file.Length;
                                    // A destination folder is created only here, because an
                                    // existing target file already proves its folder exists. In
                                    // mode 1 the folder came from the browse dialog.
                                    if (foldermode == 2 && !System.IO.Directory.Exists(outputPath[iC]))
                                    {
                                        System.IO.Directory.CreateDirectory(outputPath[iC]);
                                    }
                                    else if (foldermode == 3 && !System.IO.Directory.Exists(foldermodepath))
                                    {
                                        System.IO.Directory.CreateDirectory(foldermodepath);
                                    }
                                    System.IO.File.Move(file.FullName, targetPath);
                                    ListViewItem newItem = new ListViewItem(Path.GetFileName(targetPath));
                                    newItem.SubItems.Add(targetPath);
                                    newItem.SubItems.Add("Refer to Signer Information for signing times !");
                                  
                                    newItem.SubItems.Add(Convert.ToString(Math.Ceiling(curFileSize / 1024)) + " KB");
									lvSignedFiles.Items.Add(newItem);
                                }//if
                            }//inner foreach
                        }//for
                    }
                    else
                    {
                        // When some files failed, only the successful entries are walked, through
                        // the two parallel lists. outputPath cannot be used here because its
                        // indexes also count the failed files.
                        for (int iMove = 0; iMove < outputDirDirectoryList.Count; iMove++)
                        {
                            DirectoryInfo dirFiles = new DirectoryInfo((string)tempDirectoryList[iMove]);
                            foreach (FileInfo file in dirFiles.GetFiles())
                            {
                                string tPath = Path.Combine(outputDirDirectoryList[iMove].ToString(), file.Name);
                                if (System.IO.File.Exists(tPath))
                                {
                                    switch (MessageBox.Show(tPath + " already exists. Would you like to overwrite the file ?", "Sign", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question))
                                    {
                                        case DialogResult.Yes:
                                            {
                                                // As in the success path, the size is taken before
                                                // the delete and move change where the file is.
                                                double curFileSize = file.Length;
                                                File.Delete(tPath);
                                                File.Move(file.FullName, tPath);
                                                ListViewItem newItem = new ListViewItem(Path.GetFileName(tPath));
                                                newItem.SubItems.Add(tPath);
                                                newItem.SubItems.Add("Refer to Signer Information for signing times !");
                                             
                                                newItem.SubItems.Add(Convert.ToString(Math.Ceiling(curFileSize / 1024)) + " KB");
												lvSignedFiles.Items.Add(newItem);

                                                break;
                                            }
                                        case DialogResult.Cancel:
                                            {
                                                break;
                                            }
                                        case DialogResult.No:
                                            {
                                                break;
                                            }
                                    }
                                }
                                else
                                {
                                    // The same folder creation as in the success path, but the
                                    // destination is read from the parallel list.
                                    double curFileSize = file.Length;
                                    if (foldermode == 2 && !System.IO.Directory.Exists(outputDirDirectoryList[iMove].ToString()))
                                    {
                                        System.IO.Directory.CreateDirectory(outputDirDirectoryList[iMove].ToString());
                                    }
                                    else if (foldermode == 3 && !System.IO.Directory.Exists(foldermodepath))
                                    {
                                        System.IO.Directory.CreateDirectory(foldermodepath);
                                    }
                                    System.IO.File.Move(file.FullName, tPath);
                                    ListViewItem newItem = new ListViewItem(Path.GetFileName(tPath));
                                    newItem.SubItems.Add(tPath);
                                    newItem.SubItems.Add("Refer to Signer Information for signing times !");
                                   
                                    newItem.SubItems.Add(Convert.ToString(Math.Ceiling(curFileSize / 1024)) + " KB");
									lvSignedFiles.Items.Add(newItem);
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // The folder-cancel case is recognised by its exact text. Changing the message
                // thrown above would make a cancelled dialog show an error box.
                if (ex.Message != "A folder must be specified for files(s) to be extracted.")
                {
                    MessageBox.Show(ex.Message, "Extract", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
            finally
            {
                // The try wraps the whole loop, so one delete that fails ends cleanup of the
                // remaining folders, and the error is dropped.
                try
                {
                    for (int i = 0; i < tempDirectoryList.Count; i++)
                    {
                        Directory.Delete((string)tempDirectoryList[i], true);
                    }
                }
                catch (Exception) { }
            }

            // The summary is built after the finally block, so it is shown even after an
            // exception, with whatever results were collected. For example, 2 corrupted out of 5
            // entries gives "All files extracted :  2 out of 5 File(s) corrupted".
            ArrayList showSignerDetails = new ArrayList();

            if (counter > 0)
            {
                showSignerDetails.Add("Summary");
                showSignerDetails.Add("=================================================================================");
                showSignerDetails.Add("All files extracted :  " + counter + " out of " + lvFilesToBeSigned.Items.Count + " File(s) corrupted");
                showSignerDetails.Add("=================================================================================");
            }

            for (int loopcount = 0; loopcount < verifyResult.Count; loopcount++)
            {
                showSignerDetails.Add((string)verifyResult[loopcount]);
            }
            // For an empty work area, nothing was collected, so an empty array clears the box and
            // the colour ends black.
            string[] signerTemp = new string[showSignerDetails.Count];
            string keyWord = "<Corrupted>";

            for (int count = 0; count < showSignerDetails.Count; count++)
            {
                signerTemp[count] = (string)showSignerDetails[count];
            }
            // The box text and its colour are set once, after all the lines have been collected:
            // a half-filled array has null slots, which TextBox.Lines rejects under Mono.
            txtSignerInfo.Lines = signerTemp;

            // Lines are joined with '.', which the keyword does not contain, so a match cannot
            // span two lines. The box turns red exactly when a single line contains "<Corrupted>".
            // The search is case-sensitive.
            StringBuilder strBuilder = new StringBuilder();
            foreach (string str in signerTemp)
            {
                strBuilder.Append(str);
                strBuilder.Append('.');
            }
            if (strBuilder.ToString().IndexOf(keyWord) >= 0)
            { txtSignerInfo.ForeColor = System.Drawing.Color.Red; }
            else
            {
                txtSignerInfo.ForeColor = System.Drawing.Color.Black;
            }
        }

        /// <summary>
        /// Identical to extractToolStripMenuItem_Click except that it passes 1 to ExtractToFolder,
        /// and its first four messages write "&lt;corrupted&gt;" in lower case.
        /// </summary>
        private void tsExtract_Click(object sender, System.EventArgs e)
		{
            string foldermodepath = Properties.Settings.Default.outputFolderPath;
            int foldermode = Properties.Settings.Default.folderMode;
            ArrayList tempDirectoryList = new ArrayList();
			ArrayList verifyResult = new ArrayList();
			
			// Counts files whose result matched a marker branch, at most once each, for the
			// summary header.
			int counter = 0;
			// Appended in step with tempDirectoryList, and only for files that did not fail.
			ArrayList outputDirDirectoryList = new ArrayList();
			
			try
			{
				if (lvFilesToBeSigned.Items.Count==0)
				{
					throw new Exception("No files have been selected in the Work Area for extraction");
				}
				else
				{
					txtSignerInfo.Clear();

					string[] filesToExtract = new string[lvFilesToBeSigned.Items.Count];
					string[] outputPath = new string[lvFilesToBeSigned.Items.Count];
					string[] result = new string[lvFilesToBeSigned.Items.Count];
					bool errorOccured = false;
					string folderpath = "";
					string tempDirCreated = "";
					for (int i=0; i< filesToExtract.Length; i++)
					{
						filesToExtract[i] = lvFilesToBeSigned.Items[i].SubItems[1].Text;
					}
					
					// The destination is chosen once for all files, before any extraction starts,
					// so a cancel leaves no temp folders behind.
					if (foldermode == 1)
					{
						folderBrowserDialog1.Description = "Browse and select a destination folder for the extracted signed file(s).";
						if (folderBrowserDialog1.ShowDialog()==DialogResult.Cancel)
						{
							throw new Exception("A folder must be specified for files(s) to be extracted.");
						}
						else
						{
							folderpath = folderBrowserDialog1.SelectedPath;
						}
					}
					
					for (int j=0; j < filesToExtract.Length; j++ )
					{
						tempDirCreated = (Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
						Directory.CreateDirectory(tempDirCreated);
						
						if (foldermode == 1)
						{
							outputPath[j] = folderpath;
						}
						else if (foldermode == 2)
						{
							// Mode 2 puts each file's output in an "_ent" folder next to its own
							// source, so files from different folders go to different places.
							folderpath = (Path.Combine(Path.GetDirectoryName(filesToExtract[j]),"_ent"));
							outputPath[j] = folderpath;
						}
						else if (foldermode == 3)
						{
							outputPath[j]=foldermodepath;
						}
						
						string[] filesToExtractZip2= new string[]{filesToExtract[j]};
						// Only element 0 of the returned array is read, because a single path is
						// passed.
						result[j] = crypto.ExtractToFolder(filesToExtractZip2,tempDirCreated, 1)[0];
						// The failure check below reads the result as it came back, before the
						// branches swap its marker for the user's message.
						string extractResult = result[j];

						if (result[j].IndexOf("ASN.1 Decoding Fail") >=0)
						{
							// The lower-case "<corrupted>" written here does not match the
							// case-sensitive "<Corrupted>" search at the end, so these lines alone
							// do not turn the box red.
							result[j] = result[j].Replace("ASN.1 Decoding Fail","File is either <corrupted> or not a valid signed file");
							counter = counter + 1;
						}
						else if (result[j].IndexOf("Unable to retrieve DN") >= 0)
						{
							result[j] = result[j].Replace("Unable to retrieve DN","File is either <corrupted> or not a valid signed file");
							counter = counter + 1;
						}
						else if (result[j].IndexOf("Unable to retrieve signing time") >= 0)
						{
							result[j] = result[j].Replace("Unable to retrieve signing time","File is either <corrupted> or not a valid signed file");
							counter = counter + 1;
						}
						else if (result[j].IndexOf("Unable to retrieve original filename") >= 0)
						{
							result[j] = result[j].Replace("Unable to retrieve original filename","File is either <corrupted> or not a valid signed file");
							counter = counter + 1;
						}
						else if (result[j].IndexOf("tempOutput")>=0)
						{
							// The whole result is replaced with a line carrying the "<Corrupted>"
							// keyword and the file's path.
							result[j] = "This File is <Corrupted> :" + filesToExtract[j];
							counter = counter + 1;
							
						}
						else if (result[j].IndexOf("blank")>=0)
						{
							result[j] ="This File is <Corrupted> :" + filesToExtract[j];
							counter = counter + 1;
						}
						else if (result[j].IndexOf("filename_truncated")>=0)
						{
							result[j] = "This File is <Corrupted> :" + filesToExtract[j];
							counter = counter + 1;
						}
						else if (result[j].IndexOf("(V3Err) Verify Failed")>=0)
						{
							result[j] = "This File is <Corrupted> :" + filesToExtract[j];
							counter = counter + 1;
						}
						else if (result[j].IndexOf("(V3Err) ExtractToFolder Failed")>=0)
						{
							result[j] = "This File is <Corrupted> :" + filesToExtract[j];
							counter = counter + 1;
						}
						else if (result[j].IndexOf("(V7Err)") >= 0)
						{
							result[j] = "This File is <Corrupted> :" + filesToExtract[j];
							counter = counter + 1;
						}

						else if (result[j].IndexOf("V7Err") >= 0)
						{
							result[j] = "This File is <Corrupted> :" + filesToExtract[j];
							counter = counter + 1;
						}
						else if (result[j].IndexOf("verification incomplete") >= 0)
						{
							result[j] = "This File is <Corrupted> :" + filesToExtract[j];
							counter = counter + 1;
						}
						verifyResult.Add(result[j]);
						verifyResult.Add(string.Empty);
						// The decision uses the saved text rather than result[j], because the
						// branches above may already have replaced the marker phrase.
						if(extractResult.ToUpper().IndexOf("EXTRACTTOFOLDER FAILED")>0 || extractResult.ToUpper().IndexOf("VERIFY FAILED")>0 || extractResult.ToUpper().IndexOf("VERIFICATION INCOMPLETE")>0)
						{
							errorOccured = true;
						}
						else
						{
							tempDirectoryList.Add(tempDirCreated);
							outputDirDirectoryList.Add(outputPath[j]);
						}
					}
					
					// With every file successful, each list position has a temp folder and an
					// output path.
					if (!errorOccured)
					{
						for(int iC=0; iC<filesToExtract.Length; iC++ )
						{
							DirectoryInfo dirFiles = new DirectoryInfo((string)tempDirectoryList[iC]);
							foreach(FileInfo file in dirFiles.GetFiles())
							{
								string targetPath = Path.Combine(outputPath[iC],file.Name);
								if(System.IO.File.Exists(targetPath))
								{
									// Yes deletes the existing target before the move because
									// File.Move refuses to overwrite. No and Cancel skip only this
									// file.
									switch (MessageBox.Show(targetPath + " already exists. Would you like to overwrite the file ?","Sign",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Question))
									{
										case DialogResult.Yes :
											{
												double curFileSize = file.Length;
												System.IO.File.Delete(targetPath);
												System.IO.File.Move(file.FullName,targetPath);
												ListViewItem newItem = new ListViewItem(Path.GetFileName(targetPath));
												newItem.SubItems.Add(targetPath);
												newItem.SubItems.Add("Refer to Signer Information for signing times !");
                                                
                                                newItem.SubItems.Add(Convert.ToString(Math.Ceiling(curFileSize / 1024)) + " KB");												
												lvSignedFiles.Items.Add(newItem);
											
												break;
											}
										case DialogResult.Cancel :
											{
												break;
											}
										case DialogResult.No :
											{
												break;
											}
									}
								}
								else
								{
									double curFileSize = file.Length;	
									// Mode 2 and mode 3 folders are created on first use; a mode 1
									// folder already exists because it came from the browse
									// dialog.
									if (foldermode == 2 && !System.IO.Directory.Exists(outputPath[iC]))
									{
										System.IO.Directory.CreateDirectory(outputPath[iC]);
									}
									else if (foldermode == 3 && !System.IO.Directory.Exists(foldermodepath))
									{
										System.IO.Directory.CreateDirectory(foldermodepath);
									}
									System.IO.File.Move(file.FullName,targetPath);
									ListViewItem newItem = new ListViewItem(Path.GetFileName(targetPath));
									newItem.SubItems.Add(targetPath);
									newItem.SubItems.Add("Refer to Signer Information for signing times !");

                                    newItem.SubItems.Add(Convert.ToString(Math.Ceiling(curFileSize / 1024)) + " KB");
									lvSignedFiles.Items.Add(newItem);
								}//if
							}//inner foreach
						}//for
					}
					else
					{
						// Walks only the files that succeeded, using the parallel lists, because
						// outputPath still has slots for the failed ones.
						for (int iMove = 0; iMove < outputDirDirectoryList.Count; iMove++)
						{
							DirectoryInfo dirFiles = new DirectoryInfo((string)tempDirectoryList[iMove]);
							foreach(FileInfo file in dirFiles.GetFiles())
							{
								string tPath = Path.Combine(outputDirDirectoryList[iMove].ToString(),file.Name);
								if(System.IO.File.Exists(tPath))
								{
									switch (MessageBox.Show(tPath + " already exists. Would you like to overwrite the file ?","Sign",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Question))
									{
										case DialogResult.Yes :
										{
											double curFileSize = file.Length;
											File.Delete(tPath);
											File.Move(file.FullName,tPath);
											ListViewItem newItem = new ListViewItem(Path.GetFileName(tPath));
											newItem.SubItems.Add(tPath);
											newItem.SubItems.Add("Refer to Signer Information for signing times !");

                                            newItem.SubItems.Add(Convert.ToString(Math.Ceiling(curFileSize / 1024)) + " KB");
											lvSignedFiles.Items.Add(newItem);
											
											break;
										}
										case DialogResult.Cancel :
										{
											break;
										}
										case DialogResult.No :
										{
											break;
										}
									}
								}
								else
								{
									double curFileSize = file.Length;
									if (foldermode == 2 && !System.IO.Directory.Exists(outputDirDirectoryList[iMove].ToString()))
									{
										System.IO.Directory.CreateDirectory(outputDirDirectoryList[iMove].ToString());
									}
									else if (foldermode == 3 && !System.IO.Directory.Exists(foldermodepath))
									{
										System.IO.Directory.CreateDirectory(foldermodepath);
									}
									System.IO.File.Move(file.FullName,tPath);
									ListViewItem newItem = new ListViewItem(Path.GetFileName(tPath));
									newItem.SubItems.Add(tPath);
									newItem.SubItems.Add("Refer to Signer Information for signing times !");

                                    newItem.SubItems.Add(Convert.ToString(Math.Ceiling(curFileSize / 1024)) + " KB");
									lvSignedFiles.Items.Add(newItem);
								}
							}
						}
						
					}
				}
			}
			catch (Exception ex)
			{
				// A cancelled folder dialog ends the click quietly; any other error is shown.
				if (ex.Message != "A folder must be specified for files(s) to be extracted.")
				{
					MessageBox.Show(ex.Message,"Extract",MessageBoxButtons.OK,MessageBoxIcon.Asterisk);
				}
			}
			finally
			{
				try
				{
					// Removes the temp folders of the successful files after their contents were
					// moved or skipped.
					for (int i = 0; i < tempDirectoryList.Count; i++)
					{
						Directory.Delete((string)tempDirectoryList[i], true);
					}
				} 
				catch (Exception) { }
			}
			ArrayList showSignerDetails = new ArrayList();

            if (counter > 0)
            {
                showSignerDetails.Add("Summary");
                showSignerDetails.Add("=================================================================================");
                showSignerDetails.Add("All files extracted :  " + counter + " out of " + lvFilesToBeSigned.Items.Count + " File(s) corrupted");
                showSignerDetails.Add("=================================================================================");
            }

            for (int loopcount = 0; loopcount < verifyResult.Count; loopcount++)
            {
                showSignerDetails.Add((string)verifyResult[loopcount]);
            }
            string[] signerTemp = new string[showSignerDetails.Count];
            string keyWord = "<Corrupted>";

            for (int count = 0; count < showSignerDetails.Count; count++)
            {
                signerTemp[count] = (string)showSignerDetails[count];
            }
			// The box gets the whole array at once, after every line is in place.
			txtSignerInfo.Lines=signerTemp;

			StringBuilder strBuilder = new StringBuilder();
			foreach(string str in signerTemp)
			{
				strBuilder.Append(str);
				strBuilder.Append('.');
			}
			// Red only if some line holds "<Corrupted>" with that exact capitalisation.
			if(strBuilder.ToString().IndexOf(keyWord)>=0)
			{txtSignerInfo.ForeColor=System.Drawing.Color.Red;}
			else
			{
				txtSignerInfo.ForeColor=System.Drawing.Color.Black;
			}
		}

		private void frmMain_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode== Keys.F5)
			{
				// Both paths are saved before the old tree is disposed. A null SelectedNode throws
				// NullReferenceException here.
				string partNodePath = folderTree1.SelectedNode.FullPath;
				string directoryNodePath = folderTree1.SelectedNode.FilePath;								
				
				// The old tree is removed from the panel before it is disposed, so the panel never
				// holds a disposed control.
				panel8.Controls.Remove(folderTree1);
				folderTree1.Dispose();
				folderTree1 = new FolderTree(); // Recreate tree.
				this.folderTree1.BackColor = System.Drawing.SystemColors.Window;
				this.folderTree1.Cursor = System.Windows.Forms.Cursors.Default;
				this.folderTree1.Dock = System.Windows.Forms.DockStyle.Fill;
				this.folderTree1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
				this.folderTree1.ForeColor = System.Drawing.SystemColors.WindowText;
				this.folderTree1.HideSelection = false;
				this.folderTree1.LineColor = System.Drawing.Color.White;
				this.folderTree1.Location = new System.Drawing.Point(0,0);
				this.folderTree1.Name = "folderTree1";
				this.folderTree1.Size = new System.Drawing.Size(313, 278);
				this.folderTree1.TabIndex = 0;
				// The new instance starts with no handlers, so AfterSelect must be wired again or
				// folder selections would no longer reach folderTree1_AfterSelect.
				this.folderTree1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.folderTree1_AfterSelect);
				panel8.Controls.Add(folderTree1);
				folderTree1.Focus();
				// The earlier node is reselected only if its folder still exists on disk;
				// otherwise the new tree keeps its default selection.
				if (Directory.Exists(directoryNodePath))
				{
					folderTree1.SelectNodeFromFullPath(partNodePath);
				}//end if
				// fileList1 still refers to the disposed tree until it is pointed at the new one,
				// so this assignment must come before Refresh.
				fileList1.FolderTree=folderTree1;
				fileList1.Refresh();
			}
			else if (e.KeyCode == Keys.Delete)
			{
				foreach(ListViewItem item in lvFilesToBeSigned.SelectedItems)
				{
					lvFilesToBeSigned.Items.Remove(item);
				}
				// Once at most one entry is left, the view buttons are enabled again. tsVerify is
				// enabled when the list is empty or its only entry is a .ENT package. A single
				// plain file leaves tsVerify as it was, and nothing here disables a button.
				if (lvFilesToBeSigned.Items.Count<=1)
				{
					tsViewDocument.Enabled=true;
					viewFileToolStripMenuItem.Enabled=true;
					
					if(lvFilesToBeSigned.Items.Count>0)
					{
						if (lvFilesToBeSigned.Items[0].SubItems[1].Text.ToUpper().EndsWith(".ENT"))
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
		}

		private void removeSelectedItemsToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			// The same removal as the Delete key, but nothing happens when the work area is
			// already empty.
			if(lvFilesToBeSigned.Items.Count>0)
			{

				foreach(ListViewItem item in lvFilesToBeSigned.SelectedItems)
				{
					lvFilesToBeSigned.Items.Remove(item);
				}
				// The buttons are re-enabled by the same rules as the Delete key.
				if (lvFilesToBeSigned.Items.Count<=1)
				{
					tsViewDocument.Enabled=true;
					viewFileToolStripMenuItem.Enabled=true;
					
					if(lvFilesToBeSigned.Items.Count>0)
					{
						if (lvFilesToBeSigned.Items[0].SubItems[1].Text.ToUpper().EndsWith(".ENT"))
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
		}
    }
}
