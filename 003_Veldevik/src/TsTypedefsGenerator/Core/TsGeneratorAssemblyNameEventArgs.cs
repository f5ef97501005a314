/*
 * Event data carrying an assembly; handlers may fill in the two file name properties and set
 * Handled.
 */
using System;
using System.Reflection;

namespace Veldevik.TsTypedefsGenerator.Core
{
    public class TsGeneratorAssemblyNameEventArgs : EventArgs
    {
        public TsGeneratorAssemblyNameEventArgs(Assembly assembly)
        {
            Assembly = assembly;
        }

        public Assembly Assembly { get; }

        public string FileNameReferencedFromRoot { get; set; }

        public string FileName { get; set; }

        public bool Handled { get; set; }
    }
}
