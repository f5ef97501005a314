/*
 * A list of ranges, e.g. the references a find operation collects.
 */
using System.Collections.Generic;

namespace Veldevik.Common
{
    public class RangeList : List<IRange>, IRangeList
    {
    }
}
