using System.ComponentModel.Design;
using System.Windows.Forms.Design;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// The designer's commands: undo and redo go to the undo engine, the others to the menu command
    /// service of the current design surface (its designers register them).
    /// </summary>
    public class FormDesignerCommands : IFormDesignerCommands
    {
        private readonly IFormDesignerControl owner;

        public FormDesignerCommands(IFormDesignerControl owner)
        {
            this.owner = owner;
        }

        public bool CanUndo => UndoEngine?.CanUndo == true;

        public bool CanRedo => UndoEngine?.CanRedo == true;

        private IUndoEngine UndoEngine => owner.ServiceContainer?.GetService(typeof(IUndoEngine)) as IUndoEngine;

        private IMenuCommandService MenuCommandService => owner.ServiceContainer?.GetService(typeof(IMenuCommandService)) as IMenuCommandService;

        public void Undo()
        {
            if (CanUndo)
                UndoEngine.Undo();
        }

        public void Redo()
        {
            if (CanRedo)
                UndoEngine.Redo();
        }

        public bool CanDelete => CanInvoke(StandardCommands.Delete);

        public void Delete() => Invoke(StandardCommands.Delete);

        public bool CanCut => CanInvoke(StandardCommands.Cut);

        public void Cut() => Invoke(StandardCommands.Cut);

        public bool CanCopy => CanInvoke(StandardCommands.Copy);

        public void Copy() => Invoke(StandardCommands.Copy);

        public bool CanPaste => CanInvoke(StandardCommands.Paste);

        public void Paste() => Invoke(StandardCommands.Paste);

        public bool CanSelectAll => CanInvoke(StandardCommands.SelectAll);

        public void SelectAll() => Invoke(StandardCommands.SelectAll);

        public bool CanProperties => CanInvoke(StandardCommands.Properties);

        public void Properties() => Invoke(StandardCommands.Properties);

        public bool CanViewCode => CanInvoke(StandardCommands.ViewCode);

        public void ViewCode() => Invoke(StandardCommands.ViewCode);

        public bool CanKeyMoveDown => CanInvoke(MenuCommands.KeyMoveDown);

        public void KeyMoveDown() => Invoke(MenuCommands.KeyMoveDown);

        public bool CanKeyMoveUp => CanInvoke(MenuCommands.KeyMoveUp);

        public void KeyMoveUp() => Invoke(MenuCommands.KeyMoveUp);

        public bool CanKeyMoveLeft => CanInvoke(MenuCommands.KeyMoveLeft);

        public void KeyMoveLeft() => Invoke(MenuCommands.KeyMoveLeft);

        public bool CanKeyMoveRight => CanInvoke(MenuCommands.KeyMoveRight);

        public void KeyMoveRight() => Invoke(MenuCommands.KeyMoveRight);

        public bool CanKeyNudgeDown => CanInvoke(MenuCommands.KeyNudgeDown);

        public void KeyNudgeDown() => Invoke(MenuCommands.KeyNudgeDown);

        public bool CanKeyNudgeUp => CanInvoke(MenuCommands.KeyNudgeUp);

        public void KeyNudgeUp() => Invoke(MenuCommands.KeyNudgeUp);

        public bool CanKeyNudgeLeft => CanInvoke(MenuCommands.KeyNudgeLeft);

        public void KeyNudgeLeft() => Invoke(MenuCommands.KeyNudgeLeft);

        public bool CanKeyNudgeRight => CanInvoke(MenuCommands.KeyNudgeRight);

        public void KeyNudgeRight() => Invoke(MenuCommands.KeyNudgeRight);

        public bool CanKeySizeHeightIncrease => CanInvoke(MenuCommands.KeySizeHeightIncrease);

        public void KeySizeHeightIncrease() => Invoke(MenuCommands.KeySizeHeightIncrease);

        public bool CanKeySizeHeightDecrease => CanInvoke(MenuCommands.KeySizeHeightDecrease);

        public void KeySizeHeightDecrease() => Invoke(MenuCommands.KeySizeHeightDecrease);

        public bool CanKeySizeWidthDecrease => CanInvoke(MenuCommands.KeySizeWidthDecrease);

        public void KeySizeWidthDecrease() => Invoke(MenuCommands.KeySizeWidthDecrease);

        public bool CanKeySizeWidthIncrease => CanInvoke(MenuCommands.KeySizeWidthIncrease);

        public void KeySizeWidthIncrease() => Invoke(MenuCommands.KeySizeWidthIncrease);

        public bool CanKeyNudgeHeightIncrease => CanInvoke(MenuCommands.KeyNudgeHeightIncrease);

        public void KeyNudgeHeightIncrease() => Invoke(MenuCommands.KeyNudgeHeightIncrease);

        public bool CanKeyNudgeHeightDecrease => CanInvoke(MenuCommands.KeyNudgeHeightDecrease);

        public void KeyNudgeHeightDecrease() => Invoke(MenuCommands.KeyNudgeHeightDecrease);

        public bool CanKeyNudgeWidthDecrease => CanInvoke(MenuCommands.KeyNudgeWidthDecrease);

        public void KeyNudgeWidthDecrease() => Invoke(MenuCommands.KeyNudgeWidthDecrease);

        public bool CanKeyNudgeWidthIncrease => CanInvoke(MenuCommands.KeyNudgeWidthIncrease);

        public void KeyNudgeWidthIncrease() => Invoke(MenuCommands.KeyNudgeWidthIncrease);

        public bool CanKeyDefaultAction => CanInvoke(MenuCommands.KeyDefaultAction);

        public void KeyDefaultAction() => Invoke(MenuCommands.KeyDefaultAction);

        public bool CanKeyCancel => CanInvoke(MenuCommands.KeyCancel);

        public void KeyCancel() => Invoke(MenuCommands.KeyCancel);

        public bool CanKeySelectNext => CanInvoke(MenuCommands.KeySelectNext);

        public void KeySelectNext() => Invoke(MenuCommands.KeySelectNext);

        public bool CanKeySelectPrevious => CanInvoke(MenuCommands.KeySelectPrevious);

        public void KeySelectPrevious() => Invoke(MenuCommands.KeySelectPrevious);

        private bool CanInvoke(CommandID commandId)
        {
            var command = MenuCommandService?.FindCommand(commandId);
            return command != null && command.Enabled && command.Supported;
        }

        private void Invoke(CommandID commandId)
        {
            if (CanInvoke(commandId))
                MenuCommandService.GlobalInvoke(commandId);
        }
    }
}
