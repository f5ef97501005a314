using System.Collections.Generic;
using System.Drawing;

namespace Veldevik.Scripter.Debugger
{
    /// <summary>
    /// Answers questions about source positions of the debugged script (file paths, the method
    /// or type that encloses a position).
    /// </summary>
    public interface IScopeResolutionService
    {
        void Reset();

        string GetMethodName(string fileName, Point position, IList<string> parameters, bool includeParamNames = true, bool includeParamTypes = true);

        string GetRelativeFilePath(string fileName);

        string[] GetDirectlyAvailableTypePrefixes(string fileName, Point position);

        string GetEnclosingTypeName(string fileName, Point position);

        string[] GetUsingStaticTypeNames(string fileName);
    }
}
