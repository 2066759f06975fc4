/*
 * Offers DataRow, DataTable and collection extension helpers. Get and Achieve both read a cell and
 * pass it to ChangeType, which maps null, DBNull and blank strings to default(T) and converts
 * other values with the invariant culture. Converter supplies a per-column empty value, and the
 * Collection helpers are linear scans.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;

namespace Beldevo.Year_2020_Rep.Unity
{
    /// <summary>
    /// DataTable / DataRow / 集合 的扩展方法
    /// </summary>
    public static class DataExtensions
    {
        #region DataRow

        /// <summary>
        /// 读取行中某列的值, 空值或不存在的列返回默认值
        /// </summary>
        public static T Get<T>(this DataRow row, string column)
        {
            // A missing row, table or column returns default(T) instead of throwing, so callers
            // can read optional columns such as gjcf or reserved.
            if (row == null || row.Table == null || !row.Table.Columns.Contains(column))
                return default(T);
            return ChangeType<T>(row[column]);
        }

        /// <summary>
        /// 设置行中某列的值, null 存为 DBNull
        /// </summary>
        public static void Set(this DataRow row, string column, object value)
        {
            // Stores DBNull for null, because a DataRow cell cannot hold a plain null.
            row[column] = value ?? DBNull.Value;
        }

        #endregion

        #region DataTable

        /// <summary>
        /// 取表中某行某列的值, 空值、不存在的行或列返回默认值
        /// </summary>
        public static T Achieve<T>(this DataTable table, int rowIndex, string column)
        {
            // An index outside 0..Rows.Count-1 also yields default(T).
            if (table == null || rowIndex < 0 || rowIndex >= table.Rows.Count || !table.Columns.Contains(column))
                return default(T);
            return ChangeType<T>(table.Rows[rowIndex][column]);
        }

        /// <summary>
        /// 设置表中某行某列的值
        /// </summary>
        public static void SetRow(this DataTable table, int rowIndex, string column, object value)
        {
            table.Rows[rowIndex].Set(column, value);
        }

        /// <summary>
        /// 记录数据表所属的对象
        /// </summary>
        public static DataTable Tag(this DataTable table, object owner)
        {
            // Uses the "Tag" key in ExtendedProperties and replaces any earlier owner.
            table.ExtendedProperties["Tag"] = owner;
            return table;
        }

        /// <summary>
        /// 列类型对应的空单元格默认值
        /// </summary>
        public static object Converter(this Type columnType)
        {
            if (columnType == typeof(string))
                return string.Empty;
            // Numeric value types get zero in their own type, for example (short)0 for Int16. Char
            // and Boolean fall through to DBNull.
            if (columnType.IsValueType && Type.GetTypeCode(columnType) >= TypeCode.SByte && Type.GetTypeCode(columnType) <= TypeCode.Decimal)
                return Convert.ChangeType(0, columnType);
            return DBNull.Value;
        }

        #endregion

        #region 集合

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
        {
            return new ObservableCollection<T>(source);
        }

        public static T Find<T>(this Collection<T> source, Predicate<T> match)
        {
            foreach (T item in source)
                if (match(item)) return item;
            // No match returns default(T), which cannot be told apart from a matched item that is
            // itself null or default.
            return default(T);
        }

        public static List<T> FindAll<T>(this Collection<T> source, Predicate<T> match)
        {
            List<T> result = new List<T>();
            foreach (T item in source)
                if (match(item)) result.Add(item);
            return result;
        }

        public static bool Exists<T>(this Collection<T> source, Predicate<T> match)
        {
            foreach (T item in source)
                if (match(item)) return true;
            return false;
        }

        #endregion

        private static T ChangeType<T>(object value)
        {
            if (value == null || value == DBNull.Value)
                return default(T);
            // A value already of type T is returned with no conversion.
            if (value is T)
                return (T)value;
            // For a Nullable target the underlying type is used, so "5" converts to int? as 5.
            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (target == typeof(string))
                return (T)(object)Convert.ToString(value, CultureInfo.InvariantCulture);
            string text = value as string;
            if (text != null)
            {
                // A whitespace-only string gives default(T).
                if (text.Trim().Length == 0)
                    return default(T);
                // Integral targets are parsed as double first, so "12.0" gives 12 and "12.5" gives
                // 12, because Convert rounds a half to the even number. A non-numeric string such
                // as "abc" throws FormatException.
                if (target != typeof(double) && target != typeof(decimal) && target != typeof(float) && target != typeof(bool) && target != typeof(char) && target.IsPrimitive)
                    return (T)Convert.ChangeType(double.Parse(text, CultureInfo.InvariantCulture), target, CultureInfo.InvariantCulture);
            }
            // Inputs that cannot be converted throw here, for example InvalidCastException or
            // FormatException.
            return (T)Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }
}
