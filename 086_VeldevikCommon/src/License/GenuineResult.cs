/*
 * Outcome of ExtendedLicense.IsGenuineEx.
 */
namespace Veldevik.Common.License
{
    public enum GenuineResult
    {
        Genuine,
        NotGenuine,
        InternetError,
    }
}
