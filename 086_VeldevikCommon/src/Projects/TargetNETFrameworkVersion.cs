/*
 * Versions of the .NET Framework reference assemblies a project can target.
 */
namespace Veldevik.Common.Projects.DotNet
{
    public enum TargetNETFrameworkVersion
    {
        /// <summary>The newest version installed.</summary>
        Latest,
    }
}
