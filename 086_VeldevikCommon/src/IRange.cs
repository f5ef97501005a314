/*
 * A span of text between two points (X = column, Y = line).
 */
using System;
using System.Drawing;

namespace Veldevik.Common
{
    public interface IRange : ICloneable
    {
        Point StartPoint { get; set; }

        Point EndPoint { get; set; }

        bool IsEmpty { get; }
    }
}
