/*
 * Reads assembly bytes from a settable file path and raises AssemblyChanged when
 * NotifyAssemblyChanged is called.
 */
using System;
using System.IO;

namespace Veldevik.FormDesigner.WinForms
{
	public class DesignedComponentAssemblyFileProvider : IDesignedComponentAssemblyProvider
	{
		public event EventHandler AssemblyChanged;

		public string AssemblyFilePath { get; set; }

		public void NotifyAssemblyChanged()
		{
			AssemblyChanged?.Invoke(this, EventArgs.Empty);
		}

		public bool TryGetAssemblyBytes(out byte[] assemblyBytes)
		{
			assemblyBytes = null;
			var filePath = AssemblyFilePath;
			// A null path or missing file yields false and a null array; read errors are not
			// caught.
			if (filePath == null || !File.Exists(filePath))
				return false;
			assemblyBytes = File.ReadAllBytes(filePath);
			return true;
		}
	}
}
