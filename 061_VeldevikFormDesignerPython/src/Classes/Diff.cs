using System;

namespace Veldevik.FormDesigner.Python.Classes
{
    /// <summary>
    /// Class representing one diff operation.
    /// </summary>
    internal class Diff
    {
        /// <summary>
        /// One of: INSERT, DELETE or EQUAL.
        /// </summary>
        public Operation operation;
        /// <summary>
        /// The text associated with this diff operation.
        /// </summary>
        public String text;

        /// <summary>
        /// Constructor.  Initializes the diff with the provided values.
        /// </summary>
        /// <param name="operation">One of INSERT, DELETE or EQUAL.</param>
        /// <param name="text">The text being applied.</param>
        public Diff(Operation operation, String text)
        {
            // Construct a diff with the specified operation and text.
            this.operation = operation;
            this.text = text;
        }

        /// <summary>
        /// Display a human-readable version of this Diff.
        /// </summary>
        /// <returns>A human-readable version of this Diff.</returns>
        public override string ToString()
        {
            // Newlines are shown as pilcrows so the output fits on one line. A null text throws
            // here.
            String prettyText = this.text.Replace('\n', '\u00b6');
            return "Diff(" + this.operation + ",\"" + prettyText + "\")";
        }

        /// <summary>
        /// Is this Diff equivalent to another Diff?
        /// </summary>
        /// <param name="obj">Another Diff to compare against.</param>
        /// <returns>True or false.</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // Any object that is not a Diff is never equal.
            Diff p = obj as Diff;
            if (p == null)
            {
                return false;
            }

            return p.operation == this.operation && p.text == this.text;
        }

        /// <summary>
        /// Typed overload that uses the same rule and needs no cast.
        /// </summary>
        public bool Equals(Diff obj)
        {
            if (obj == null)
            {
                return false;
            }

            return obj.operation == this.operation && obj.text == this.text;
        }

        /// <summary>
        /// Hash code of this diff.
        /// </summary>
        /// <returns>A hash code value for this diff.</returns>
        public override int GetHashCode()
        {
            // Combines the same two fields that Equals compares, so equal diffs hash alike.
            // Requires a non-null text.
            return this.text.GetHashCode() ^ this.operation.GetHashCode();
        }
    }
}
