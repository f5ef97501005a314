namespace Veldevik.Editor.Roslyn.Wpf
{
    /// <summary>
    /// Indexes in the code explorer's image strip (the order 085's CodeUtils and CodeExplorer use:
    /// namespace 2, class 3, const 4, field 8, interface 9, method 10, struct 12; the kinds between
    /// follow the strip's alphabetical order: delegate 5, enum 6, event 7, property 11).
    /// </summary>
    internal static class ExplorerImages
    {
        public const int Namespace = CodeExplorer.NameSpaceImage;
        public const int Class = 3;
        public const int Const = 4;
        public const int Delegate = 5;
        public const int Enum = 6;
        public const int Event = 7;
        public const int Field = 8;
        public const int Interface = 9;
        public const int Method = 10;
        public const int Property = 11;
        public const int Struct = CodeExplorer.StructImage;
    }
}
