/*
 * Compares int arrays by content so they can act as keys in hashed collections: two arrays match
 * when both are non-null, equal in length and equal at every index.
 */
using System.Collections.Generic;
using System.Linq;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;

namespace Beldevo.Year_2020_Rep.JTableLib.Common
{
    public class ArrayIEqualityComparer : IEqualityComparer<int[]>
    {

        public bool Equals(int[] x, int[] y)
        {
            // Two null arrays also count as unequal, so a null array never matches even itself.
            if (x == null || y == null)
            {
                return false;
            }
            if (x.Length != y.Length)
            {
                return false;
            }

            bool isSame = true;
            for (int i = 0; i < x.Length; i++)
            {
                if (x[i] != y[i])
                {
                    isSame = false;
                    break;
                }
            }

            return isSame;
        }

        public int GetHashCode(int[] obj)
        {
            // {1, 2, 3} hashes as the string "1-2-3", so arrays that Equals treats as equal always
            // get the same hash.
            return string.Join<int>("-", obj).GetHashCode();
        }
    }
}
