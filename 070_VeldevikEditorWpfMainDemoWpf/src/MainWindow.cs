/*
 * The demo's main window: a File menu and a TextEditor. Opening a file gives the editor the
 * parser its extension names (C#, Visual Basic, Python, XAML, XML), and the window takes that
 * parser's toolbox bitmap as its icon through BitmapExtensions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Veldevik.Syntax;
using Veldevik.Syntax.Lexer;
using Veldevik.Syntax.Parsers.Python;
using Veldevik.Syntax.Parsers.Roslyn;
using Veldevik.Syntax.Parsers.XAML;

namespace Veldevik.Editor.Wpf.MainDemo_Wpf
{
    public class MainWindow : Window
    {
        private static readonly Dictionary<string, Type> Parsers = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
        {
            { ".cs", typeof(CsParser) },
            { ".vb", typeof(VbParser) },
            { ".py", typeof(PythonParser) },
            { ".xaml", typeof(XAMLParser) },
            { ".xml", typeof(XmlParser) },
        };

        private readonly TextEditor editor = new TextEditor();

        public MainWindow()
        {
            Title = "Veldevik Editor WPF Demo";
            Width = 900;
            Height = 650;
            var open = new MenuItem { Header = "_Open..." };
            open.Click += (s, e) =>
            {
                var dialog = new Microsoft.Win32.OpenFileDialog();
                if (dialog.ShowDialog(this) == true)
                    OpenFile(dialog.FileName);
            };
            var exit = new MenuItem { Header = "E_xit" };
            exit.Click += (s, e) => Close();
            var file = new MenuItem { Header = "_File" };
            file.Items.Add(open);
            file.Items.Add(exit);
            var menu = new Menu();
            menu.Items.Add(file);
            var panel = new DockPanel();
            DockPanel.SetDock(menu, Dock.Top);
            panel.Children.Add(menu);
            panel.Children.Add(editor);
            Content = panel;
            editor.Outlining.AllowOutlining = true;
        }

        /// <summary>Loads a file into the editor with the parser of its extension.</summary>
        public void OpenFile(string fileName)
        {
            (editor.Lexer as IDisposable)?.Dispose();
            editor.Lexer = null;
            editor.Source.LoadFile(fileName);
            if (Parsers.TryGetValue(Path.GetExtension(fileName), out Type parserType))
            {
                var parser = (ILexer)Activator.CreateInstance(parserType);
                if (parser is ISyntaxParser syntaxParser)
                    syntaxParser.FileName = fileName;
                editor.Lexer = parser;
                if (TypeDescriptor.GetAttributes(parserType)[typeof(System.Drawing.ToolboxBitmapAttribute)] is System.Drawing.ToolboxBitmapAttribute bitmap
                    && bitmap.GetImage(parserType) is System.Drawing.Bitmap image)
                    Icon = image.ToImageSource();
            }

            Title = Path.GetFileName(fileName) + " - Veldevik Editor WPF Demo";
        }
    }
}
