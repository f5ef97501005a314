// Stand-in for the toolkit's localized common strings (MitaVo.Localization): the English texts.
namespace MitaVo.Localization
{
    public class CommonStrings
    {
        public static CommonStrings Default { get; set; } = new();

        public string LineNumber { get; set; } = "Line number";

        public string WindowTitleGoToLine { get; set; } = "Go To Line";

        public string ButtonOk { get; set; } = "OK";

        public string ButtonCancel { get; set; } = "Cancel";
    }
}
