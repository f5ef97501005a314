/*
 * A project whose code runs on .NET.
 */
namespace Veldevik.Common.Projects.DotNet
{
    public abstract class DotNetProject : Projects.Project
    {
    }
}
