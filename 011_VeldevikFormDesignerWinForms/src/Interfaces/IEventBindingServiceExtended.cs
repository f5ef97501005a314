using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// The designer's event binding service over the user code of the form.
    /// </summary>
    public interface IEventBindingServiceExtended : IEventBindingService
    {
        /// <summary>
        /// Gets the names of the user code methods that can handle the event.
        /// </summary>
        ICollection GetCompatibleMethods(EventDescriptor e);
    }
}
