namespace Veldevik.Common
{
    public static class DisplayImages
    {
        /// <summary>Set when some display is scaled above 1, so the large image sets are used.</summary>
        public static bool UseLargeImages { get; set; }
    }
}
