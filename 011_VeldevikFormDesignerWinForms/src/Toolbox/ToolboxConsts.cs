/*
 * Holds the toolbox's display texts as static settable properties, so each default string can be
 * replaced at runtime.
 */
namespace Veldevik.FormDesigner.WinForms.Toolbox
{
    /// <exclude/>
    public static class ToolboxConsts
    {
        public static string SearchTextBoxWatermark { get; set; } = "Search Toolbox";

        public static string NoResultsFound { get; set; } = "No results found.";

        public static string DummyCategory { get; set; } = "Dummy Category";
    }
}
