namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    /// <summary>
    /// The text box of the output panel (<see cref="OutputTextBox"/> by default, see
    /// <see cref="OutputPanel.CreateOutputTextBox"/>).
    /// </summary>
    public interface IOutputTextBox
    {
        string SelectedText { get; }

        bool HasText { get; }

        void SetText(string s);

        void Add(string s);

        void Clear();
    }
}
