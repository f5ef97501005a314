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

        /// <summary>
        /// Moves <paramref name="pos"/> for an edit at (<paramref name="x"/>, <paramref name="y"/>) that added
        /// <paramref name="deltaY"/> lines (removed when negative) and <paramref name="deltaX"/> columns on the edit line.
        /// A position before the edit point stays (one at the edit point too, when <paramref name="endPos"/> is set);
        /// one inside removed lines goes to the edit point. Gives true when it moved.
        /// </summary>
        public static bool UpdatePos(int x, int y, int deltaX, int deltaY, ref Point pos, bool endPos)
        {
            if (pos.Y < y || (pos.Y == y && (endPos ? pos.X <= x : pos.X < x)))
                return false;
            var old = pos;
            if (deltaY < 0 && pos.Y > y && pos.Y <= y - deltaY)
                pos = new Point(x, y);
            else
                pos = new Point(pos.Y == y ? pos.X + deltaX : pos.X, pos.Y + deltaY);
            return pos != old;
        }

        public override string ToString() =>
            string.Format("({0},{1})-({2},{3})", StartPoint.X, StartPoint.Y, EndPoint.X, EndPoint.Y);
    }
}
