/*
 * The demo program's start: a WPF application whose main window shows a file (the first
 * command-line argument, or one chosen with File > Open) in the TextEditor.
 */
using System;
using System.Windows;

namespace Veldevik.Editor.Wpf.MainDemo_Wpf
{
    public class App : Application
    {
        [STAThread]
        public static int Main(string[] args)
        {
            var app = new App();
            var window = new MainWindow();
            if (args.Length > 0)
                window.OpenFile(args[0]);
            return app.Run(window);
        }
    }
}
