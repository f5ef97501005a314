/*
 * Holds one row of DataTipListBox as set by CreateItem: the evaluation result, the label and value
 * text, an image index and whether the row can be expanded. Setters are private, and ToString
 * returns the name for default drawing.
 */
using Veldevik.Scripter.Debugger.ExpressionEvaluation;

namespace Veldevik.Scripter.Debugger.UI.DataTips
{
    internal class DataTipListBoxItem
    {
        public DataTipListBoxItem(EvaluationResult data, string name, string value, int imageIndex, bool hasChildren)
        {
            Data = data;
            Name = name;
            Value = value;
            ImageIndex = imageIndex;
            HasChildren = hasChildren;
        }

        public EvaluationResult Data { get; private set; }

        public string Name { get; private set; }

        public string Value { get; private set; }

        public int ImageIndex { get; private set; }

        public bool HasChildren { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
