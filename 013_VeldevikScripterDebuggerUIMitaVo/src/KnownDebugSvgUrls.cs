/*
 * Builds the embedded-resource URLs for the debugger's SVG icons by filling one template with each
 * icon's file name. Each URL is a settable static property initialized when the type is first
 * used, so callers can point an icon at another resource. KnownDebugSvgImages reads these URLs
 * when it first creates each image.
 */
namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    public class KnownDebugSvgUrls
    {
        /// <summary>
        /// The {0} slot takes the file name without extension; for example "debug-stop" gives
        /// "embres:Veldevik.Scripter.Debugger.UI.MitaVo.Resources.Svg.debug-stop.svg".
        /// </summary>
        private const string ResTemplate = "embres:Veldevik.Scripter.Debugger.UI.MitaVo.Resources.Svg.{0}.svg";
        
        /// <summary>
        /// The name is inserted as given, with no case change or checking.
        /// </summary>
        private static string GetImageUrl(string name)
        {
            return string.Format(ResTemplate, name);
        }

        /// <summary>
        /// Script debugger
        /// </summary>
        public static string UrlImageStartDebug { get; set; } = GetImageUrl("debug-run");
        
        /// <summary>
        /// Script debugger
        /// </summary>
        public static string UrlImageCompile { get; set; } = GetImageUrl("debug-compile");

        /// <summary>
        /// Script debugger
        /// </summary>
        public static string UrlImageStartNoDebug { get; set; } = GetImageUrl("debug-run-nodebug");
        
        /// <summary>
        /// Script debugger
        /// </summary>
        public static string UrlImageBreakAll { get; set; } = GetImageUrl("debug-break-all");

        /// <summary>
        /// Script debugger
        /// </summary>
        public static string UrlImageRestart { get; set; } = GetImageUrl("debug-restart");

        /// <summary>
        /// Script debugger
        /// </summary>
        public static string UrlImageStepInto { get; set; } = GetImageUrl("debug-step-in");

        /// <summary>
        /// Script debugger
        /// </summary>
        public static string UrlImageStepOut { get; set; } = GetImageUrl("debug-step-out");

        /// <summary>
        /// Script debugger
        /// </summary>
        public static string UrlImageStepOver { get; set; } = GetImageUrl("debug-step-over");
        /// <summary>
        /// Script debugger
        /// </summary>
        public static string UrlImageStop { get; set; } = GetImageUrl("debug-stop");
        
        public static string UrlImageEvaluate { get; set; } = GetImageUrl("evaluate");
        
        /// <summary>
        /// Names are inserted exactly as written, so this URL and the ones after it use capitalized
        /// names, while those above are lowercase with hyphens.
        /// </summary>
        public static string UrlImageEvaluating { get; set; } = GetImageUrl("Evaluating");
        
        public static string UrlImageFieldInternal { get; set; } = GetImageUrl("FieldInternal");
        
        public static string UrlImageFieldPrivate { get; set; } = GetImageUrl("FieldPrivate");

        public static string UrlImageFieldProtected { get; set; } = GetImageUrl("FieldProtected");
        
        public static string UrlImageFieldPublic { get; set; } = GetImageUrl("FieldPublic");
        
        
        public static string UrlImagePropertyInternal { get; set; } = GetImageUrl("PropertyInternal");

        public static string UrlImagePropertyPrivate { get; set; } = GetImageUrl("PropertyPrivate");
        
        public static string UrlImagePropertyProtected { get; set; } = GetImageUrl("PropertyProtected");
        
        public static string UrlImagePropertyPublic { get; set; } = GetImageUrl("PropertyPublic");
        
        /// <summary>
        /// Assigning a new value after ImgStaticMembers has been read does not change that cached
        /// image unless the image is reset to null.
        /// </summary>
        public static string UrlImageStaticMembers { get; set; } = GetImageUrl("StaticMembers");

    }
}
