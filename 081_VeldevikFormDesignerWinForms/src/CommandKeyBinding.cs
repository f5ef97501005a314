using System;
using System.Dynamic;
using System.Windows.Forms;

namespace Veldevik.FormDesigner.WinForms
{
/// <summary>
/// A <see cref="CommandKeyBinding"/> is a keyboard shortcut consisting of a trigger key,
/// a combination of modifier keys (SHIFT, CTRL, ALT etc.), an action to perform if the trigger
/// key is pressed along with a modifier key combination, and an action used to decide if the
/// first action can be performed. The second action is used to enable and disable the key
/// binding, despite of the modifier keys pressed at a given time.
/// </summary>
public class CommandKeyBinding
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CommandKeyBinding" /> class,
    /// using the specified key code, combination of modifier keys, and action to perform.
    /// </summary>
    /// <param name="keyCode">The code of the key the key binding should be bound to.</param>
    /// <param name="modifierKeys">
    /// The combination of modifier keys (Shift, Ctrl, Alt) required to activate
    /// this key binding.
    /// </param>
    /// <param name="do">
    /// The action to perform when the required key is pressed with the required
    /// modifier key combination.
    /// </param>
    /// <param name="canDo">
    /// The action to perform to decide if the first action can be performed. The second action is used to
    /// enable and disable the key binding, despite of the modifier keys pressed
    /// at a given time.
    /// </param>
    public CommandKeyBinding(Keys keyCode, Keys modifierKeys, Action @do, Func<bool> canDo)
    {
        // Null actions are accepted and stored as given.
        KeyCode = keyCode;
        Modifiers = modifierKeys;
        Do = @do;
        CanDo = canDo;
    }

    /// <summary>
    /// A <see cref="System.Windows.Forms.Keys" /> value that represents the key
    /// trigger of the <see cref="CommandKeyBinding" />.
    /// </summary>
    public Keys KeyCode
    {
        get;
        private set;
    }

    /// <summary>
    /// A <see cref="System.Windows.Forms.Keys" /> value that represents
    /// the combination of modifier keys required by the <see cref="CommandKeyBinding" />.
    /// </summary>
    public Keys Modifiers
    {
        get;
        private set;
    }

    /// <summary>
    /// An action to be performed when the required <see cref="KeyCode" /> is pressed with the required
    /// <see cref="Modifiers" />
    /// key combination. If the action can be performed is determined by the <see cref="CanDo" /> action.
    /// </summary>
    public Action Do
    {
        get;
        private set;
    }

    /// <summary>
    /// An action to determine if the  <see cref="Do" /> action can be performed. If <code>false</code>,
    /// the key binding is disabled.
    /// </summary>
    public Func<bool> CanDo
    {
        get;
        private set;
    }
}
}
