/*
 * Stand-in for System.Web.HttpContext (.NET Framework's ASP.NET), which .NET 10 lacks.
 * There is no ASP.NET web context on .NET 10, so Current is always null.
 */
namespace System.Web
{
    public sealed class HttpContext
    {
        private HttpContext()
        {
        }

        /// <summary>
        /// The web context of the current request; none exists here.
        /// </summary>
        public static HttpContext Current => null;

        public HttpServerUtility Server { get; } = new HttpServerUtility();
    }

    public sealed class HttpServerUtility
    {
        internal HttpServerUtility()
        {
        }

        /// <summary>
        /// Maps a virtual path to a physical one; without a web application the path stays as given.
        /// </summary>
        public string MapPath(string path) => path;
    }
}
