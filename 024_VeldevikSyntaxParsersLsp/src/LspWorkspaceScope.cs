/*
 * Lets parsers share one LspWorkspace (and so one language server): parsers given the same scope
 * use the workspace the first of them creates, after WorkspaceInitializer has set it up.
 */
using System;

namespace Veldevik.Syntax.Parsers.Lsp
{
    public class LspWorkspaceScope
    {
        /// <summary>
        /// Gets or sets the workspace shared by the parsers of this scope.
        /// </summary>
        public LspWorkspace? Workspace { get; set; }

        /// <summary>
        /// Gets or sets the action run on a workspace created for this scope before it is used.
        /// </summary>
        public Action<LspWorkspace>? WorkspaceInitializer { get; set; }
    }
}
