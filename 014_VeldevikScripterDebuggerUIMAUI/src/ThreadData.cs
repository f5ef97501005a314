namespace Veldevik.Scripter.Debugger.UI.MAUI
{
    /// <summary>
    /// One row of the threads view: a thread and the texts its columns show.
    /// </summary>
    public class ThreadData
    {
        public ThreadInfo? Thread { get; set; }

        public int Id { get; set; }

        public string? Name { get; set; }

        public string? Scope { get; set; }

        public string? ImageUrl { get; set; }
    }
}
