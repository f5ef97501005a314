using System;
using System.Windows.Forms;

namespace Veldevik.FormDesigner.WinForms;

/// <summary>
/// Encapsulates data for a key binding's command.
/// </summary>
public class CommandKeyBinding
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CommandKeyBinding"/> class.
    /// </summary>
    /// <param name="keyCode">The key code.</param>
    /// <param name="modifierKeys">The key modifiers.</param>
    /// <param name="do">The action invoked when the key is pressed.</param>
    /// <param name="canDo">An optional predicate queried to determine whether the key is enabled.</param>
    public CommandKeyBinding(
        Keys keyCode,
        Keys modifierKeys,
        Action @do,
        Func<bool> canDo)
    {
        // CanDo may be null, which the parameter docs describe as optional; Do is not checked here
        // either.
        KeyCode = keyCode;
        Modifiers = modifierKeys;
        Do = @do;
        CanDo = canDo;
    }

    /// <summary>
    /// Gets the key code.
    /// </summary>
    public Keys KeyCode { get; private set; }

    /// <summary>
    /// Gets the key modifiers.
    /// </summary>
    public Keys Modifiers { get; private set; }

    /// <summary>
    /// Gets the action to be done when the key is pressed.
    /// </summary>
    public Action Do { get; private set; }

    /// <summary>
    /// Gets an optional function that evaluates whether the key is enabled.
    /// </summary>
    public Func<bool> CanDo { get; private set; }
}
