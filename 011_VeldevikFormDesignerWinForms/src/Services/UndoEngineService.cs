using System;
using System.Collections.Generic;
using System.ComponentModel.Design;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// Undo engine of the designer: keeps the units the designer records in an undo and a redo stack.
    /// A unit undone goes to the redo stack; undoing it again (its Undo toggles) redoes it. A new unit
    /// clears the redo stack.
    /// </summary>
    public class UndoEngineService : UndoEngine, IUndoEngine
    {
        private readonly Action stateChanged;
        private readonly Stack<UndoUnit> undoUnits = new Stack<UndoUnit>();
        private readonly Stack<UndoUnit> redoUnits = new Stack<UndoUnit>();

        public UndoEngineService(IServiceProvider provider, Action stateChanged)
            : base(provider)
        {
            this.stateChanged = stateChanged;

            // What the designer does while it loads the form is not recorded (Mono's undo engine would
            // serialize components that have no name yet): recording starts once the form is loaded.
            if (provider.GetService(typeof(IDesignerHost)) is IDesignerHost host && host.RootComponent == null)
            {
                Enabled = false;
                host.LoadComplete += (o, e) => Enabled = true;
            }
        }

        public bool CanUndo => undoUnits.Count > 0;

        public bool CanRedo => redoUnits.Count > 0;

        public void Undo()
        {
            if (!CanUndo)
                return;

            var unit = undoUnits.Pop();
            unit.Undo();
            redoUnits.Push(unit);
            stateChanged?.Invoke();
        }

        public void Redo()
        {
            if (!CanRedo)
                return;

            var unit = redoUnits.Pop();
            unit.Undo();
            undoUnits.Push(unit);
            stateChanged?.Invoke();
        }

        protected override void AddUndoUnit(UndoUnit unit)
        {
            undoUnits.Push(unit);
            redoUnits.Clear();
            stateChanged?.Invoke();
        }
    }
}
