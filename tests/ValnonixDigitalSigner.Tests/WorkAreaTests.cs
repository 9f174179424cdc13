/*
 * Exercises the folder tree and its two file lists, the Work Area queue and which toolbar buttons
 * it enables, and the refresh paths. It also covers removal and clearing, copying a signed file
 * out, and the Information Area context menu. Controls are found by name with s.Get, and protected
 * handlers such as OnDoubleClick and OnKeyDown are raised through Signer.Raise. Paths the form
 * shows use backslashes, so expected paths convert the test's forward slashes.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using Hypercoder.Windows.Forms;
using Xunit;

namespace ValnonixDigitalSigner.Tests
{
    /// <summary>Browsing, queueing, refreshing, the lists and the Information Area menu.</summary>
    public class WorkAreaTests
    {
        [Fact]
        public void The_tree_lists_a_folders_files_and_My_Computer_shows_the_second_list()
        {
            Signer.With(s =>
            {
                // The files are created out of order but listed sorted by name.
                s.File("b.pdf", "b");
                s.File("a.txt", "a");
                s.OpenFolder(s.Dir);
                FileList files = s.Get<FileList>("fileList1");
                Assert.Equal(new[] { "a.txt", "b.pdf" }, Signer.Names(files));
                Assert.Equal(s.Dir.Replace('/', '\\') + "\\a.txt", ((FileListItem)files.Items[0]).FilePath);

                // The root folder sits under My Computer as /, and its list matches the files of /
                // regardless of order.
                s.Get<FolderTree>("folderTree1").SelectNodeFromFullPath("My Computer\\/");
                Assert.Equal(Directory.GetFiles("/").Select(Path.GetFileName).OrderBy(n => n), Signer.Names(files).OrderBy(n => n));

                // Selecting My Computer itself hides the file list and shows fileList2 instead.
                s.Get<FolderTree>("folderTree1").SelectNodeFromFullPath("My Computer");
                Assert.False(files.Visible);
                Assert.True(s.Get<FileList>("fileList2").Visible);
            });
        }

        [Fact]
        public void Double_click_queues_a_file_once_and_Verify_and_View_follow_the_queue()
        {
            Signer.With(s =>
            {
                // 1500 bytes is about 1.46 KB and shows as 2 KB, so the size is rounded up.
                // Queueing the same path twice leaves one row.
                string a = s.File("a.txt", new string('a', 1500));
                s.Queue(a, a);
                ListViewItem row = Assert.Single(s.WorkArea.Items.Cast<ListViewItem>());
                Assert.Equal(new[] { "a.txt", a.Replace('/', '\\'), "2 KB" }, row.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(c => c.Text));
                // Across these steps and the drag test, View is enabled only while the Work Area
                // holds a single row. Verify is enabled for the lone .ent file but not for the
                // lone .txt file.
                Assert.False(s.Get<ToolStripButton>("tsVerify").Enabled);
                Assert.True(s.Get<ToolStripButton>("tsViewDocument").Enabled);

                s.Queue(s.File("b.ent", "b"));
                Assert.False(s.Get<ToolStripButton>("tsViewDocument").Enabled);
                s.Select(0);
                // Row 0 is a.txt, so only b.ent remains.
                s.Click("tsRemovefromList");
                Assert.Equal(new[] { "b.ent" }, Signer.Names(s.WorkArea));
                Assert.True(s.Get<ToolStripButton>("tsVerify").Enabled);
                Assert.True(s.Get<ToolStripButton>("tsViewDocument").Enabled);
            });
        }

        [Fact]
        public void A_file_inside_a_zip_is_refused_and_a_selected_zip_is_queued()
        {
            Signer.With(s =>
            {
                // A zip with one empty entry; opening the zip's path queues the zip itself.
                string zip = Path.Combine(s.Dir, "docs.zip");
                using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                {
                    archive.CreateEntry("inner.pdf");
                }
                s.OpenFolder(zip);
                Assert.Equal(new[] { "docs.zip" }, Signer.Names(s.WorkArea));

                FileList files = s.Get<FileList>("fileList1");
                // The list shows the entry as a path below the zip.
                Assert.Equal(zip.Replace('/', '\\') + "\\inner.pdf", ((FileListItem)files.Items[0]).FilePath);
                files.Items[0].Selected = true;
                // Double-clicking the entry is refused, and the queue still holds only the zip.
                Signer.Raise(files, "OnDoubleClick", EventArgs.Empty);
                Assert.Equal(new[] { "Double-Click file: Attempting to add a file within a zip file. User is required to unzip the file first." }, Signer.TakeDialogs());
                Assert.Equal(new[] { "docs.zip" }, Signer.Names(s.WorkArea));
            });
        }

        [Fact]
        public void Files_dragged_onto_the_Work_Area_are_queued()
        {
            Signer.With(s =>
            {
                // The dropped paths are given with backslashes.
                s.Drop(s.File("a.txt", "a").Replace('/', '\\'), s.File("b.txt", "b").Replace('/', '\\'));
                Assert.Equal(new[] { "a.txt", "b.txt" }, Signer.Names(s.WorkArea));
                Assert.False(s.Get<ToolStripButton>("tsViewDocument").Enabled);
            });
        }

        [Fact]
        public void Refresh_and_F5_rebuild_the_tree_and_keep_the_selected_folder()
        {
            Signer.With(s =>
            {
                s.File("a.txt", "a");
                // A refresh runs before any folder is open. The loop then checks both the toolbar
                // button and F5 with a folder selected.
                s.Click("tsRefresh");
                s.OpenFolder(s.Dir);
                foreach (Action refresh in new Action[] { () => s.Click("tsRefresh"), () => Signer.Raise(s.Form, "OnKeyDown", new KeyEventArgs(Keys.F5)) })
                {
                    FolderTree before = s.Get<FolderTree>("folderTree1");
                    // A file with a unique name is created before the refresh and must appear
                    // after it.
                    string added = s.File(Guid.NewGuid() + ".txt", "new");
                    refresh();
                    FolderTree tree = s.Get<FolderTree>("folderTree1");
                    // Each refresh replaces the tree with a new control, placed first in panel8,
                    // and reselects the same folder.
                    Assert.NotSame(before, tree);
                    Assert.Same(tree, s.Get<Panel>("panel8").Controls[0]);
                    Assert.Equal(s.Dir.Replace('/', '\\'), tree.SelectedNode.FilePath);
                    Assert.Contains(Path.GetFileName(added), Signer.Names(s.Get<FileList>("fileList1")));
                }
            });
        }

        [Fact]
        public void Remove_and_Clear_empty_the_lists()
        {
            Signer.With(s =>
            {
                s.Queue(s.File("a.txt", "a"), s.File("b.txt", "b"), s.File("c.txt", "c"));
                // With nothing selected Remove is refused; Delete then removes a.txt and the menu
                // item removes b.txt.
                s.Select();
                s.Click("tsRemovefromList");
                Assert.Equal(new[] { "Remove: No files have been selected in the Work Area for removal." }, Signer.TakeDialogs());
                s.Select(0);
                Signer.Raise(s.Form, "OnKeyDown", new KeyEventArgs(Keys.Delete));
                s.Select(0);
                s.Click("removeSelectedItemsToolStripMenuItem");
                Assert.Equal(new[] { "c.txt" }, Signer.Names(s.WorkArea));

                s.SignedFiles.Items.Add("x.ent");
                // This item clears only the signed list, while the next one clears the Work Area
                // as well.
                s.Click("clearToolStripMenuItem");
                Assert.Empty(s.SignedFiles.Items);
                s.SignedFiles.Items.Add("x.ent");
                s.Click("clearWorkAreaSignedExtractedFileDetailsAreaToolStripMenuItem");
                Assert.Empty(s.WorkArea.Items);
                Assert.Empty(s.SignedFiles.Items);

                s.Queue(s.File("d.txt", "d"));
                s.SignedFiles.Items.Add("x.ent");
                s.Info.Text = "info";
                // The toolbar Clear also empties the Information Area.
                s.Click("tsClearedSignedFiles");
                Assert.Empty(s.WorkArea.Items);
                Assert.Empty(s.SignedFiles.Items);
                Assert.Equal("", s.Info.Text);
            });
        }

        [Fact]
        public void Copy_To_Folder_copies_a_signed_file_and_will_not_overwrite_it()
        {
            Signer.With(s =>
            {
                string target = Temp.Folder();
                // A signed-list row keeps the file's path in its second column, and the copied
                // file holds that file's text.
                ListViewItem signed = s.SignedFiles.Items.Add("x.ent");
                signed.SubItems.Add(s.File("x.ent", "signed"));
                signed.Selected = true;
                // Both clicks use the same target folder. The first copies the file; the second
                // finds it already there and refuses to overwrite it.
                Signer.Answer(target, DialogResult.OK, target);
                s.Click("copyToFolderToolStripMenuItem");
                s.Click("copyToFolderToolStripMenuItem");
                string copy = Path.Combine(target, "x.ent");
                Assert.Equal("signed", File.ReadAllText(copy));
                string[] messages = Signer.TakeDialogs().Where(d => d.StartsWith("Copy To Folder")).ToArray();
                Assert.Equal(new[] { "Copy To Folder: File successfully copied to " + copy, "Copy To Folder: " + copy + " already exists. Unable to proceed with copying." }, messages);
            });
        }

        [Fact]
        public void Information_Area_menu_selects_copies_saves_and_clears()
        {
            Signer.With(s =>
            {
                s.Info.Text = "Signer DN : CN=Test User";
                // A right-click sends WM_CONTEXTMENU; the box must show the form's menu, not its own
                // (Mono's own menu would hold the test's thread, so it is ruled out first).
                Assert.Null(Signer.Field<ContextMenu>(s.Info, "context_menu", typeof(Control)));
                // The message targets the box and carries the box's handle as the window that was
                // clicked.
                Message rightClick = Message.Create(s.Info.Handle, 0x7B, s.Info.Handle, IntPtr.Zero);
                // WndProc is protected, so TextBox's own WndProc is invoked through reflection.
                typeof(TextBox).GetMethod("WndProc", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(s.Info, new object[] { rightClick });
                ContextMenuStrip menu = s.Get<ContextMenuStrip>("ctxMenuSignerInfo");
                Assert.True(menu.Visible);
                // The menu is closed before the next step.
                menu.Close();
                // With no text highlighted, Copy and Save both refuse, and Copy's message also
                // speaks of saving.
                s.Click("tsCopy");
                s.Click("tsSaveInfoAreaData");
                Assert.Equal(new[] { "Copy: Please highlight text before saving to file.", "Save Information Area: Please highlight text before saving to file." }, Signer.TakeDialogs());

                // Select All highlights the whole text, after which Copy and Save act on it.
                s.Click("tsSelectAll");
                Assert.Equal(s.Info.Text.Length, s.Info.SelectionLength);
                s.Click("tsCopy");
                Assert.Equal(s.Info.Text, Clipboard.GetText());
                string saved = Path.Combine(s.Dir, "info.txt");
                // The save dialog is answered with the path of info.txt.
                Signer.Answer(saved);
                s.Click("tsSaveInfoAreaData");
                Assert.Equal(s.Info.Text, File.ReadAllText(saved));

                s.Click("tsClearInfoArea");
                Assert.Equal("", s.Info.Text);
            });
        }
    }
}
