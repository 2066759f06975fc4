/*
 * Pairs a row and column position with a string value and style name.
 */
namespace Beldevo.Year_2020_Rep.JTableLib
{
    public struct OrgValue
    {
        public int Row;
        public int Column;
        public string value;
        public string styleName;
    }
}
