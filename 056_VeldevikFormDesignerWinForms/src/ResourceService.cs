/*
 * Hands out ResX resource readers and writers per culture, opening each one on a stream got from a
 * caller-supplied delegate. The newest reader and writer for each culture are kept in
 * dictionaries; asking again for a culture disposes or closes the previous instance before opening
 * a fresh stream. The nested wrappers dispose the stream they were built on once the base ResX
 * class has been disposed. Disposing the service closes every cached reader and writer.
 */
namespace Veldevik.FormDesigner.WinForms
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.Design;
	using System.Globalization;
	using System.IO;
	using System.Resources;

	/// <summary>
	/// Delegate for the function to be used for stream opening as a part of <see cref="IResourceService"/> implementation.
	/// </summary>
	/// <param name="mode">Access mode.</param>
	/// <param name="info">Culture information.</param>
	/// <returns>A stream providing requested access.</returns>
	public delegate Stream OpenStreamDelegate(StreamAccessMode mode, CultureInfo info);

	/// <summary>
	/// Service provider for resources retrieval.
	/// </summary>
	public class ResourceService : IResourceServiceExtended
	{
		private bool isDisposed;

		private OpenStreamDelegate openStreamFunc;

		private IServiceContainer serviceContainer;

		/// <summary>
		/// One reader per culture; the entry is replaced by each GetResourceReader call for that
		/// culture.
		/// </summary>
		private Dictionary<CultureInfo, IResourceReader> readers = new System.Collections.Generic.Dictionary<CultureInfo, IResourceReader>();

		/// <summary>
		/// One writer per culture; the entry is replaced by each GetResourceWriter call for that
		/// culture.
		/// </summary>
		private Dictionary<CultureInfo, IResourceWriter> writers = new System.Collections.Generic.Dictionary<CultureInfo, IResourceWriter>();

		private TextWriter logger;

		/// <summary>
		/// Initializes a new instance of the <see cref="ResourceService"/> class.
		/// </summary>
		/// <param name="serviceContainer">Service container required for the service.</param>
		/// <param name="openStreamFunc">Function to be used to open a stream to the resource holder.</param>
		public ResourceService(IServiceContainer serviceContainer, OpenStreamDelegate openStreamFunc)
		{
			this.serviceContainer = serviceContainer;
			this.openStreamFunc = openStreamFunc;
		}

		/// <inheritdoc />
		public void Dispose()
		{
			this.Dispose(true);
		}

		/// <inheritdoc />
		public IResourceReader GetResourceReader(CultureInfo info)
		{
			this.Log("----------> GetResourceReader " + info + "\n" + Environment.StackTrace);

			// A caller still holding the earlier reader for this culture finds it disposed once a
			// new one is requested.
			if (this.readers.TryGetValue(info, out IResourceReader ret))
			{
				ret.Dispose();
			}

			// Every call opens a new read stream through the delegate; readers are never reused.
			ret = this.MakeResourceReader(info);
			this.readers[info] = ret;
			return ret;
		}

		/// <inheritdoc />
		public IResourceWriter GetResourceWriter(CultureInfo info)
		{
			this.Log("----------> GetResourceWriter " + info + "\n" + Environment.StackTrace);

			if (this.writers.TryGetValue(info, out IResourceWriter ret))
			{
				// The earlier writer for this culture is closed before a new write stream is
				// opened.
				ret.Close();
			}

			ret = this.MakeResourceWriter(info);
			this.writers[info] = ret;
			return ret;
		}

		/// <summary>
		/// Disposes unmanaged resources.
		/// </summary>
		/// <param name="disposing">Whether dispose managed resources as well.</param>
		protected virtual void Dispose(bool disposing)
		{
			// The flag makes a second Dispose call do nothing.
			if (!this.isDisposed)
			{
				if (disposing)
				{
					foreach (IResourceReader r in this.readers.Values)
					{
						r.Close();
					}

					// After clearing, later Get calls open fresh readers and writers without
					// touching the closed ones.
					this.readers.Clear();

					foreach (IResourceWriter writer in this.writers.Values)
					{
						writer.Close();
					}

					this.writers.Clear();

					if (this.logger != null)
					{
						this.logger.Dispose();
					}
				}

				this.isDisposed = true;
			}
		}

		private void Log(string message)
		{
			if (this.logger != null)
			{
				// Flushing after each line writes every message out right away.
				this.logger.WriteLine(message);
				this.logger.Flush();
			}
		}

		private IResourceReader MakeResourceReader(CultureInfo cultureInfo)
		{
			// The stream is owned by the returned wrapper, which disposes it.
			Stream s = this.openStreamFunc.Invoke(StreamAccessMode.Read, cultureInfo);
			return new ResourceReaderWrapper(s);
		}

		private IResourceWriter MakeResourceWriter(CultureInfo cultureInfo)
		{
			Stream s = this.openStreamFunc.Invoke(StreamAccessMode.Write, cultureInfo);
			return new ResourceWriterWrapper(s);
		}

		internal class ResourceReaderWrapper : ResXResourceReader
		{
			private Stream stream;

			public ResourceReaderWrapper(Stream stream)
				: base(stream)
			{
				this.stream = stream;
			}

			protected override void Dispose(bool disposing)
			{
				base.Dispose(disposing);
				// The stream is disposed only on explicit disposal and is then set to null, so a
				// second Dispose skips it.
				if (disposing && this.stream != null)
				{
					this.stream.Dispose();
					this.stream = null;
				}
			}
		}

		internal class ResourceWriterWrapper : ResXResourceWriter
		{
			private Stream stream;

			public ResourceWriterWrapper(Stream stream)
				: base(stream)
			{
				this.stream = stream;
			}

			protected override void Dispose(bool disposing)
			{
				base.Dispose(disposing);

				// Same ownership as the reader wrapper: the stream is disposed once, after the
				// base writer has been disposed.
				if (disposing && this.stream != null)
				{
					this.stream.Dispose();
					this.stream = null;
				}
			}
		}
	}
}
