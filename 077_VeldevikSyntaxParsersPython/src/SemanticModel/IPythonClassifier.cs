namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
    /// <summary>
    /// Represents the symbols classifier.
    /// </summary>
    public interface IPythonClassifier
    {
        /// <summary>
        /// Classifies the identifier.
        /// </summary>
        /// <param name="x">The x position.</param>
        /// <param name="y">The y position.</param>
        /// <param name="identifier">The identifier.</param>
        int ClassifyIdentifier(int x, int y, string identifier);

        /// <summary>
        /// Adds the symbol to the range.
        /// </summary>
        /// <param name="x">The x position.</param>
        /// <param name="y">The y position.</param>
        /// <param name="length">The symbol length.</param>
        /// <param name="symbol">The symbol.</param>
        void AddSymbol(int x, int y, int length, IPythonSymbol symbol);

        /// <summary>
        /// Clears this instance.
        /// </summary>
        void Clear();

        /// <summary>
        /// Builds the specified syntax tree.
        /// </summary>
        /// <param name="model">The semantic model.</param>
        void Build(ISyntaxNode root, IPythonSemanticModel model);

        /// <summary>
        /// Handles position changed event.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <param name="deltaX">The delta x.</param>
        /// <param name="deltaY">The delta y.</param>
        /// <param name="ch">The character added.</param>
        void PositionChanged(int x, int y, int deltaX, int deltaY, char ch);
    }
}
