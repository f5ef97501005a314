namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// The commands of the form designer (edit, undo, keyboard moves and sizes) and whether each can run now.
    /// </summary>
    public interface IFormDesignerCommands
    {
        bool CanUndo { get; }

        void Undo();

        bool CanRedo { get; }

        void Redo();

        bool CanDelete { get; }

        void Delete();

        bool CanCut { get; }

        void Cut();

        bool CanCopy { get; }

        void Copy();

        bool CanPaste { get; }

        void Paste();

        bool CanSelectAll { get; }

        void SelectAll();

        bool CanProperties { get; }

        void Properties();

        bool CanViewCode { get; }

        void ViewCode();

        bool CanKeyMoveDown { get; }

        void KeyMoveDown();

        bool CanKeyMoveUp { get; }

        void KeyMoveUp();

        bool CanKeyMoveLeft { get; }

        void KeyMoveLeft();

        bool CanKeyMoveRight { get; }

        void KeyMoveRight();

        bool CanKeyNudgeDown { get; }

        void KeyNudgeDown();

        bool CanKeyNudgeUp { get; }

        void KeyNudgeUp();

        bool CanKeyNudgeLeft { get; }

        void KeyNudgeLeft();

        bool CanKeyNudgeRight { get; }

        void KeyNudgeRight();

        bool CanKeySizeHeightIncrease { get; }

        void KeySizeHeightIncrease();

        bool CanKeySizeHeightDecrease { get; }

        void KeySizeHeightDecrease();

        bool CanKeySizeWidthDecrease { get; }

        void KeySizeWidthDecrease();

        bool CanKeySizeWidthIncrease { get; }

        void KeySizeWidthIncrease();

        bool CanKeyNudgeHeightIncrease { get; }

        void KeyNudgeHeightIncrease();

        bool CanKeyNudgeHeightDecrease { get; }

        void KeyNudgeHeightDecrease();

        bool CanKeyNudgeWidthDecrease { get; }

        void KeyNudgeWidthDecrease();

        bool CanKeyNudgeWidthIncrease { get; }

        void KeyNudgeWidthIncrease();

        bool CanKeyDefaultAction { get; }

        void KeyDefaultAction();

        bool CanKeyCancel { get; }

        void KeyCancel();

        bool CanKeySelectNext { get; }

        void KeySelectNext();

        bool CanKeySelectPrevious { get; }

        void KeySelectPrevious();
    }
}
