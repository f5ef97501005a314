using System.Drawing.Design;
using System.IO;
using System.Reflection;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// The toolbox: categories of toolbox items the designer creates components from.
    /// </summary>
    public interface IToolboxControl
    {
        CategoryNameCollection CategoryNames { get; }

        string SelectedCategory { get; set; }

        ToolboxItem SelectedTool { get; }

        IFormDesignerControl FormDesignerControl { get; set; }

        void AddCategory(string categoryName);

        void InsertCategory(int index, string categoryName);

        void RemoveCategory(string categoryName);

        void RenameCategory(string oldName, string newName);

        void MoveCategory(string categoryName, int positionDifference);

        bool DoesCategoryExist(string categoryName);

        void AddItem(string categoryName, ToolboxItem item);

        void InsertItem(int index, string categoryName, ToolboxItem item);

        void AddItemsFromAssembly(string categoryName, Assembly assembly);

        void RemoveItem(string categoryName, ToolboxItem item);

        void MoveItem(string categoryName, ToolboxItem item, int positionDifference);

        bool DoesItemExist(string categoryName, ToolboxItem item);

        ToolboxItemCollection GetAllTools();

        ToolboxItemCollection GetToolsFromCategory(string category);

        void SetSelectedItem(string categoryName, ToolboxItem item);

        void SelectPointer();

        void EditCategory(string name);

        void EditItem();

        void ScrollToCategory(string categoryName);

        void ScrollToItem(string categoryName, ToolboxItem item);

        void Refresh();

        void Save(Stream stream);

        void Load(Stream stream);
    }
}
