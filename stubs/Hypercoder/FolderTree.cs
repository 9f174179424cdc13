// Replacement for the Hypercoder.Windows.Forms folder tree, an outside control that no registry
// serves. Root nodes are "My Computer" (the drives, as the drive list gives them) and "My Network
// Places" (empty); folders and .zip files are loaded as child nodes when their parent expands.
// FilePath uses '\' as separator, as the signer cuts names at the last '\'; Mono maps it in file
// calls when MONO_IOMAP=all.
using System;
using System.IO;
using System.Windows.Forms;

namespace Hypercoder.Windows.Forms
{
    public class FolderTreeNode : TreeNode
    {
        public string FilePath { get; private set; }

        public FolderTreeNode(string text, string filePath) : base(text)
        {
            FilePath = filePath;
        }
    }

    public class FolderTree : TreeView
    {
        public FolderTree()
        {
            FolderTreeNode computer = new FolderTreeNode("My Computer", null);
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                computer.Nodes.Add(FolderNode(drive.Name, drive.Name.Replace('/', '\\')));
            }
            Nodes.Add(computer);
            Nodes.Add(new FolderTreeNode("My Network Places", null));
            // A Windows tree view always has a selected node once shown, which the form relies on.
            SelectedNode = computer;
        }

        public new FolderTreeNode SelectedNode
        {
            get { return (FolderTreeNode)base.SelectedNode; }
            set { base.SelectedNode = value; }
        }

        /// <summary>A folder gets an empty child, so it can expand before it is read.</summary>
        private static FolderTreeNode FolderNode(string text, string filePath)
        {
            FolderTreeNode node = new FolderTreeNode(text, filePath);
            node.Nodes.Add(new TreeNode());
            return node;
        }

        protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
        {
            FolderTreeNode node = (FolderTreeNode)e.Node;
            if (node.Nodes.Count == 1 && !(node.Nodes[0] is FolderTreeNode))
            {
                node.Nodes.Clear();
                string parent = node.FilePath.TrimEnd('\\') + "\\";
                string[] folders = Directory.GetDirectories(node.FilePath);
                Array.Sort(folders);
                foreach (string folder in folders)
                {
                    node.Nodes.Add(FolderNode(Path.GetFileName(folder), parent + Path.GetFileName(folder)));
                }
                string[] zips = Directory.GetFiles(node.FilePath, "*.zip");
                Array.Sort(zips);
                foreach (string zip in zips)
                {
                    node.Nodes.Add(new FolderTreeNode(Path.GetFileName(zip), parent + Path.GetFileName(zip)));
                }
            }
            base.OnBeforeExpand(e);
        }

        /// <summary>
        /// Expands the nodes named by a TreeNode.FullPath, one level after another, and selects
        /// the last; a name not found leaves the selection as it is.
        /// </summary>
        public void SelectNodeFromFullPath(string fullPath)
        {
            TreeNodeCollection nodes = Nodes;
            TreeNode found = null;
            foreach (string text in fullPath.Split(new string[] { PathSeparator }, StringSplitOptions.None))
            {
                found = null;
                foreach (TreeNode node in nodes)
                {
                    if (node.Text == text)
                    {
                        found = node;
                        break;
                    }
                }
                if (found == null)
                {
                    return;
                }
                found.Expand();
                nodes = found.Nodes;
            }
            base.SelectedNode = found;
        }
    }
}
