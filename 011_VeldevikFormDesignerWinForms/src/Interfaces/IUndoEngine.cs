namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// Undo and redo of the designer's changes.
    /// </summary>
    public interface IUndoEngine
    {
        bool CanUndo { get; }

        bool CanRedo { get; }

        void Undo();

        void Redo();
    }
}
