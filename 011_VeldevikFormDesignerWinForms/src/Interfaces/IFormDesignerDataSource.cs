using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// Where the designer reads and writes the user code, the designer code and the resources of a form.
    /// </summary>
    public interface IFormDesignerDataSource
    {
        event EventHandler<ResourceCultureAddedEventArgs> ResourceCultureAdded;

        IEnumerable<DesignerAssemblyResources> AssemblyResources { get; }

        IDesignedComponentAssemblyProvider DesignedComponentAssembly { get; }

        string DesignedClassFullName { get; }

        string DesignerFileName { get; }

        string DefaultResourceFileName { get; }

        string UserCodeFileName { get; }

        Language UserCodeLanguage { get; }

        bool SupportsCultureResources { get; }

        string GetResourceFileName(CultureInfo cultureInfo);

        void InsertTextIntoUserCode(FormDesignerTextSourceOperations.TextInsertionOperation[] operations);

        void ReplaceTextInDesignerCode(FormDesignerTextSourceOperations.TextReplacementOperation[] operations);

        Stream OpenDesignerStream(StreamAccessMode mode);

        Stream OpenResourceStream(StreamAccessMode mode, CultureInfo cultureInfo);

        Stream OpenUserCodeStreamForReading();
    }
}
