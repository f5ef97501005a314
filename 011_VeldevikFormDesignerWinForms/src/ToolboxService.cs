/*
 * Adapts the designer's IToolboxService calls onto an IToolboxControl, which holds the actual
 * categories and tools. The interface overloads that take no host forward to the public overloads,
 * passing the host supplied at construction, and most members then delegate directly to the
 * control. Items added or removed without a category go to the "Other" category, which is created
 * on the first such add. Toolbox items are carried as WinForms DataObjects: serializing wraps the
 * item, and deserializing reads it back by the ToolboxItem type. ToolboxControl must be assigned
 * before calling members that dereference the control without a check; only SetCursor and
 * GetSelectedToolboxItem test it for null.
 */
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// Provides an implementation of <see cref="IToolboxService"/>.
    /// </summary>
    public class ToolboxService : IToolboxServiceExtended, IToolboxService
    {
        /// <summary>
        /// Category used by the category-less add and remove calls; adding creates it on demand,
        /// while removing does nothing if it is absent.
        /// </summary>
        private const string DefaultCategoryName = "Other";

        /// <summary>
        /// Host that the interface overloads without a host parameter pass on to the public
        /// overloads.
        /// </summary>
        private readonly IDesignerHost host;

        /// <summary>
        /// Control that stores categories and tools; it is null until the ToolboxControl property
        /// is set.
        /// </summary>
        private IToolboxControl toolboxControl;

        public ToolboxService(IDesignerHost host)
        {
            this.host = host;
        }

        /// <inheritdoc/>
        public CategoryNameCollection CategoryNames
        {
            get
            {
                return toolboxControl.CategoryNames;
            }
        }

        /// <inheritdoc/>
        public string SelectedCategory
        {
            get
            {
                return toolboxControl.SelectedCategory;
            }
        
            set
            {
            
            }
        }

        /// <summary>
        /// Lets the control be attached or swapped after construction; each later call uses
        /// whichever control is current at that moment.
        /// </summary>
        public IToolboxControl ToolboxControl
        {
            get
            {
                return toolboxControl;
            }
            set
            {
                toolboxControl = value;
            }
        }
        
        public void AddLinkedToolboxItem(
            ToolboxItem toolboxItem,
            string category,
            IDesignerHost host)
        {
           
        }

        /// <inheritdoc/>
        void IToolboxService.AddLinkedToolboxItem(
            ToolboxItem toolboxItem,
            IDesignerHost host)
        {
           
        }

        /// <inheritdoc/>
        public ToolboxItem DeserializeToolboxItem(
            object serializedObject,
            IDesignerHost host)
        {
            // Reads the item back from the DataObject built by SerializeToolboxItem; an argument
            // of any other type throws InvalidCastException from the cast.
            return (ToolboxItem)((DataObject)serializedObject).GetData(typeof(ToolboxItem));
        }

        /// <inheritdoc/>
        ToolboxItem IToolboxService.DeserializeToolboxItem(
            object serializedObject)
        {
            // Passes the stored host, so both overloads behave the same way.
            return DeserializeToolboxItem(serializedObject, host);
        }

        /// <inheritdoc/>
        public object SerializeToolboxItem(ToolboxItem toolboxItem)
        {
            // Wraps the item in a WinForms DataObject, which is the form DeserializeToolboxItem
            // and IsToolboxItem read.
            return new DataObject(toolboxItem);
        }
        
        public void RemoveToolboxItem(ToolboxItem toolboxItem, string category)
        {
            toolboxControl.RemoveItem(category,toolboxItem);
        }

        public void RemoveToolboxItem(ToolboxItem toolboxItem)
        {
            // If the default category does not exist yet, the removal is skipped and the control
            // is not called.
            if (!toolboxControl.DoesCategoryExist(DefaultCategoryName))
                return;
            toolboxControl.RemoveItem(DefaultCategoryName,toolboxItem);
        }

        /// <inheritdoc/>
        public bool SetCursor()
        {
            // With no control attached, nothing can be selected, so false reports that this
            // service set no cursor.
            if (toolboxControl == null)
                return false;
            if (toolboxControl.SelectedTool != null)
            {
                // When a tool is selected, the cursor switches to a crosshair and true reports
                // that the cursor was set.
                Cursor.Current = Cursors.Cross;
                return true;
            }

            return false;
        }
        
        public void AddToolboxItem(System.Drawing.Design.ToolboxItem toolboxItem, string category)
        {
            toolboxControl.AddItem(category,toolboxItem);
        }

        /// <inheritdoc/>
        void IToolboxService.AddToolboxItem(
            ToolboxItem toolboxItem)
        {
            // Creates the default category on its first use, so AddItem always has a category to
            // add to.
            if (!toolboxControl.DoesCategoryExist(DefaultCategoryName))
            {
                toolboxControl.AddCategory(DefaultCategoryName);
            }

            toolboxControl.AddItem(DefaultCategoryName,toolboxItem);
        }

        /// <inheritdoc/>
        public void AddCreator(
            ToolboxItemCreatorCallback creator,
            string format,
            IDesignerHost host)
        {
           
        }

        /// <inheritdoc/>
        void IToolboxService.AddCreator(
            ToolboxItemCreatorCallback creator,
            string format)
        {
           
        }

        /// <inheritdoc/>
        public void RemoveCreator(string format, IDesignerHost host)
        {
        }

        /// <inheritdoc/>
        void IToolboxService.RemoveCreator(string format)
        {
            
        }
        
        /// <inheritdoc/>
        public ToolboxItemCollection GetToolboxItems(
            string category,
            IDesignerHost host)
        {
            // The host argument is not used; items are looked up in the control by category name
            // only.
            return toolboxControl.GetToolsFromCategory(category);
        }

        /// <inheritdoc/>
        ToolboxItemCollection IToolboxService.GetToolboxItems(string category)
        {
            return GetToolboxItems(category, host);
        }

        /// <inheritdoc/>
        ToolboxItemCollection IToolboxService.GetToolboxItems(IDesignerHost host)
        {
            // The host argument is not used, so this returns the same result as the parameterless
            // overload.
            return toolboxControl.GetAllTools();
        }

        /// <inheritdoc/>
        ToolboxItemCollection IToolboxService.GetToolboxItems()
        {
            return toolboxControl.GetAllTools();
        }

        /// <inheritdoc/>
        public ToolboxItem GetSelectedToolboxItem(
            IDesignerHost host)
        {
            // Returns null both when no control is attached and when no tool is selected.
            if (toolboxControl != null && toolboxControl.SelectedTool != null)
            {
                return toolboxControl.SelectedTool;
            }

            return null;
        }

        /// <inheritdoc/>
        ToolboxItem IToolboxService.GetSelectedToolboxItem()
        {
            return GetSelectedToolboxItem(host);
        }

        /// <inheritdoc/>
        public void SetSelectedToolboxItem(
            ToolboxItem toolboxItem)
        {
            
        }

        /// <inheritdoc/>
        public void Refresh()
        {
            toolboxControl.Refresh();
        }

        /// <inheritdoc/>
        public bool IsSupported(
            object serializedObject,
            System.Collections.ICollection filterAttributes)
        {
            // Every object is reported as supported, whatever filter attributes are given.
            return true;
        }

        /// <inheritdoc/>
        bool IToolboxService.IsSupported(
            object serializedObject,
            IDesignerHost host)
        {
            return true;
        }
        

        /// <inheritdoc/>
        public void SelectedToolboxItemUsed()
        {
            // Once the selected tool has been used, the control switches its selection back to the
            // pointer.
            toolboxControl.SelectPointer();
        }

        public bool IsToolboxItem(object serializedObject, IDesignerHost host)
        {
            // An object counts as a toolbox item when deserializing it yields a non-null item; an
            // argument that is not a DataObject throws from the cast instead of returning false.
            if (DeserializeToolboxItem(serializedObject, host) != null)
                return true;
             return false;
        }

       
        bool IToolboxService.IsToolboxItem(object serializedObject)
        {
            // Uses the host supplied at construction.
            return IsToolboxItem(serializedObject, host);
        }
    }
}
