/*
 * A span of text between two points (X = column, Y = line).
 */
using System.Drawing;

namespace Veldevik.Common
{
    public class Range : IRange
    {
        public Range()
        {
        }

        public Range(Point startPoint, Point endPoint)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
        }

        public Range(int startX, int startY, int endX, int endY)
            : this(new Point(startX, startY), new Point(endX, endY))
        {
        }

        public Point StartPoint { get; set; }

        public Point EndPoint { get; set; }

        public bool IsEmpty => StartPoint == EndPoint;

        public virtual object Clone() => MemberwiseClone();

        public override string ToString() =>
            string.Format("({0},{1})-({2},{3})", StartPoint.X, StartPoint.Y, EndPoint.X, EndPoint.Y);
    }
}
