using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace DemoExplorer
{
    /// <summary>
    /// Lists the catalogue's pages and items, shows the selected item and starts its executable.
    /// </summary>
    class MainForm : Form
    {
        readonly TreeView tree = new TreeView { Dock = DockStyle.Left, Width = 260, HideSelection = false };
        readonly TextBox details = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
        readonly Button runButton = new Button { Dock = DockStyle.Bottom, Text = "Run", Enabled = false };

        public MainForm(string catalogPath, SampleDataLoader.LoaderConfiguration configuration)
        {
            Text = "Veldevik Demo Explorer";
            Width = 800;
            Height = 500;
            Controls.Add(details);
            Controls.Add(runButton);
            Controls.Add(tree);
            tree.AfterSelect += (s, e) => ShowItem(e.Node.Tag as SampleInfo);
            runButton.Click += (s, e) => Run(tree.SelectedNode?.Tag as SampleInfo);
            try
            {
                using (var stream = File.OpenRead(catalogPath))
                    AddPages(tree.Nodes, SampleDataLoader.LoadSampleData(stream, configuration).Pages);
                tree.ExpandAll();
            }
            catch (Exception ex)
            {
                details.Text = "The catalogue " + catalogPath + " could not be loaded: " + ex.Message;
            }
        }

        static void AddPages(TreeNodeCollection nodes, SamplePage[] pages)
        {
            foreach (var page in pages)
            {
                var node = nodes.Add(page.Name);
                if (page.PagesFirst)
                    AddPages(node.Nodes, page.Pages);
                foreach (var item in page.Items)
                    node.Nodes.Add(new TreeNode(item.Caption) { Tag = item });
                if (!page.PagesFirst)
                    AddPages(node.Nodes, page.Pages);
            }
        }

        void ShowItem(SampleInfo item)
        {
            runButton.Enabled = item != null;
            details.Text = item == null ? string.Empty :
                string.Join(Environment.NewLine + Environment.NewLine, item.Caption, item.Description, item.Note, item.ExecutablePath);
        }

        void Run(SampleInfo item)
        {
            if (item == null)
                return;
            try
            {
                Process.Start(new ProcessStartInfo(item.ExecutablePath) { UseShellExecute = false });
            }
            catch (Exception ex)
            {
                details.Text = "Could not start " + item.ExecutablePath + ": " + ex.Message;
            }
        }
    }
}
