/*
 * Orders chart points by X, and equal X values by Y with the smaller Y first; 0 is returned only
 * when both are equal.
 */
using System.Collections.Generic;
using MPLogDrawer;

namespace SymeRex.Controls
{
    class ChartPointComparer : IComparer<CPoint>
    {
        #region IComparer implementation

        public int Compare(CPoint x, CPoint y)
        {
            if (x.XValue < y.XValue) return -1;
            if (x.XValue > y.XValue) return 1;
            if (x.XValue == y.XValue && x.YValue == y.YValue) return 0;
            return x.YValue < y.YValue ? -1 : 1;
        }

        #endregion
    }
}
