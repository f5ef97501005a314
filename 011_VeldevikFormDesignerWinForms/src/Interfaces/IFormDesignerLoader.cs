using System.ComponentModel.Design.Serialization;
using System.Text;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// The designer loader of a form: loads it into the design surface and writes it back.
    /// </summary>
    public interface IFormDesignerLoader
    {
        bool IsModified { get; }

        DesignerLoader Loader { get; }

        IDesignerLoaderHost LoaderHost { get; }

        void Save();

        void Save(StringBuilder target);
    }
}
