// Replacement for the Hypercoder.Windows.Forms file list, an outside control that no registry
// serves. It follows its FolderTree's selection and lists the files of the selected folder, or the
// entries of a selected .zip file (path zip\entry), with '\' as separator like the tree.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;

namespace Hypercoder.Windows.Forms
{
    public class FileListItem : ListViewItem
    {
        public string FilePath { get; private set; }
        public long FileSize { get; private set; }

        public FileListItem(string name, string filePath, long fileSize) : base(new string[] { name, fileSize.ToString("N0") })
        {
            FilePath = filePath;
            FileSize = fileSize;
        }
    }

    public class FileList : ListView
    {
        private FolderTree folderTree;

        public FileList()
        {
            View = View.Details;
            Columns.Add("Name", 220);
            Columns.Add("Size", 90, HorizontalAlignment.Right);
        }

        public FolderTree FolderTree
        {
            get { return folderTree; }
            set
            {
                folderTree = value;
                folderTree.AfterSelect += delegate { Refresh(); };
                Refresh();
            }
        }

        public new List<FileListItem> SelectedItems
        {
            get
            {
                List<FileListItem> items = new List<FileListItem>();
                foreach (FileListItem item in base.SelectedItems)
                {
                    items.Add(item);
                }
                return items;
            }
        }

        /// <summary>Lists the selected folder or .zip file again, then repaints.</summary>
        public override void Refresh()
        {
            Items.Clear();
            FolderTreeNode node = folderTree == null ? null : folderTree.SelectedNode;
            if (node != null && node.FilePath != null)
            {
                if (File.Exists(node.FilePath))
                {
                    using (ZipArchive zip = ZipFile.OpenRead(node.FilePath))
                    {
                        foreach (ZipArchiveEntry entry in zip.Entries)
                        {
                            if (entry.Name != "")
                            {
                                Items.Add(new FileListItem(entry.Name, node.FilePath + "\\" + entry.FullName.Replace('/', '\\'), entry.Length));
                            }
                        }
                    }
                }
                else
                {
                    string[] files = Directory.GetFiles(node.FilePath);
                    System.Array.Sort(files);
                    foreach (string file in files)
                    {
                        // The path is built first: under the root, Mono gives names such as
                        // \/.dockerenv, which FileInfo reads as UNC paths.
                        string path = node.FilePath.TrimEnd('\\') + "\\" + Path.GetFileName(file);
                        FileInfo info = new FileInfo(path);
                        Items.Add(new FileListItem(info.Name, path, info.Length));
                    }
                }
            }
            base.Refresh();
        }
    }
}
