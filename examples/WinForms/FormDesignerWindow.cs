/*
 * The form designer window of the WinForms example (WinFormsExample --designer Form1.cs): a toolbox,
 * an outline and a property grid joined to a FormDesignerControl that opens the given form (its .cs
 * with the .Designer.cs and .resx beside it). FormDesignerControl is licensed: without a licence it
 * refuses, and the window shows that refusal where the designer would be.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Veldevik.FormDesigner.WinForms;
using Veldevik.FormDesigner.WinForms.PropertyGrid;

namespace Veldevik.Examples.WinForms
{
    internal class FormDesignerWindow : Form
    {
        public FormDesignerWindow(string userCodeFileName)
        {
            Text = "Form designer - " + Path.GetFileName(userCodeFileName);
            Size = new Size(1100, 700);

            var toolbox = new ToolboxControl { Dock = DockStyle.Left, Width = 220 };
            toolbox.FillWithStandardItems(true);
            var outline = new OutlineControl { Dock = DockStyle.Fill };
            var properties = new PropertyGridControl { Dock = DockStyle.Fill };
            var side = new SplitContainer { Dock = DockStyle.Right, Width = 320, Orientation = Orientation.Horizontal };
            side.Panel1.Controls.Add(outline);
            side.Panel2.Controls.Add(properties);

            Control designerView;
            try
            {
                var designer = new FormDesignerControl { Dock = DockStyle.Fill, ToolboxControl = toolbox };
                outline.FormDesignerControl = designer;
                properties.FormDesignerControl = designer;
                designer.Source = new FormDesignerDataSource(userCodeFileName, assemblyResources: new DesignerAssemblyResources[0]);
                designerView = designer;
            }
            catch (LicenseException e)
            {
                Console.WriteLine("Form designer refused: " + e.Message);
                designerView = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Text = "Form designer refused: " + e.Message };
            }

            // The filling view is added first, so the docked sides take their space before it.
            Controls.Add(designerView);
            Controls.Add(side);
            Controls.Add(toolbox);
            Load += (sender, e) => side.SplitterDistance = side.Height / 3;
        }
    }
}
