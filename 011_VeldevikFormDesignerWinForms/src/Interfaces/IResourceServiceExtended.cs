using System;
using System.ComponentModel.Design;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// The designer's resource service; disposing it closes the readers and writers it handed out.
    /// </summary>
    public interface IResourceServiceExtended : IResourceService, IDisposable
    {
    }
}
