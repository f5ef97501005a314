namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    /// <summary>
    /// Kind of a message written to the output panel: general output or debugger output, each
    /// shown or hidden by its own toolbar button.
    /// </summary>
    public enum OutputMessageKind
    {
        Normal,
        Debug,
    }
}
