/*
 * The kind of product a licence provider grants.
 */
namespace Veldevik.Common.License
{
    public enum LicenseKind
    {
        Scripter,
        FormDesigner,
    }
}
