/*
 * Asks the host to resolve an assembly or file reference of a script editor: a handler sets
 * Handled with the assembly's location or its image.
 */
using System;

namespace Veldevik.Editor.Roslyn.Wpf
{
    public class ResolveReferenceEventArgs : EventArgs
    {
        public ResolveReferenceEventArgs(string reference)
        {
            Reference = reference;
        }

        public string Reference { get; }

        public bool Handled { get; set; }

        public string AssemblyLocation { get; set; }

        public byte[] AssemblyImage { get; set; }
    }
}
