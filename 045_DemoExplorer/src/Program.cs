using System;
using System.IO;
using System.Windows.Forms;

namespace DemoExplorer
{
    static class Program
    {
        /// <summary>
        /// DemoExplorer [demoDirectory] [dataDirectory]: both default to the folders beside the
        /// executable (the catalogue Samples.xml and the built examples under Examples).
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            var configuration = new SampleDataLoader.LoaderConfiguration(
                args.Length > 0 ? args[0] : baseDirectory,
                args.Length > 1 ? args[1] : Path.Combine(baseDirectory, "Examples"));
            Application.EnableVisualStyles();
            Application.Run(new MainForm(Path.Combine(configuration.DemoDirectory, "Samples.xml"), configuration));
        }
    }
}
