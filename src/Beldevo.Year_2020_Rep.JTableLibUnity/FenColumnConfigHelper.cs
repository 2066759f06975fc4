/*
 * Answers whether a table's data column is a "fen" column by checking a per-year set of
 * "tableSign,column" keys read from fencolumn.txt in that year's configuration folder. IsFenColumn
 * builds the key for the current user year. GetFenColumns loads each year's file at most once and
 * keeps the set in a shared dictionary, guarded by a lock. A year whose file is missing is cached
 * as an empty set, so a file added later is not picked up until the process restarts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Beldevo.Year_2020_Rep.Configuration;

namespace Beldevo.Year_2020_Rep.JTableLibUnity
{
    /// <summary>
    /// 分列(保留两位小数, 数据库中按100倍存储)的配置: jtable/{年度}/fencolumn.txt, 每行 "表标识,数据列"
    /// </summary>
    public static class FenColumnConfigHelper
    {
        /// <summary>
        /// Shared cache keyed by year, filled lazily by GetFenColumns. Callers must only touch it
        /// inside the lock.
        /// </summary>
        private static Dictionary<int, HashSet<string>> _FenColumns = new Dictionary<int, HashSet<string>>();

        /// <summary>
        /// 是否为分列
        /// </summary>
        /// <param name="dataColumnName">数据列</param>
        /// <param name="tableSign">表标识</param>
        public static bool IsFenColumn(string dataColumnName, string tableSign)
        {
            // The key is joined with a comma and no spaces, e.g. table "T1" and column "c5" give
            // "T1,c5". This matches a file line "T1, c5" because spaces are stripped on load. Case
            // is ignored.
            return GetFenColumns(UserContext.Instance.CurrentYear).Contains(tableSign + "," + dataColumnName);
        }

        /// <summary>
        /// 读取年度的分列配置, 没有配置文件时该年度没有分列
        /// </summary>
        private static HashSet<string> GetFenColumns(int year)
        {
            lock (_FenColumns)
            {
                HashSet<string> columns;
                if (!_FenColumns.TryGetValue(year, out columns))
                {
                    // The set is case-insensitive, so "t1,C5" and "T1,c5" are the same entry.
                    // Duplicate lines collapse into one.
                    columns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    string path = Path.Combine(ReporterConfigratrue.GetReprotXMLFolder(year), "fencolumn.txt");
                    if (File.Exists(path))
                    {
                        foreach (string line in File.ReadAllLines(path))
                        {
                            // Blank or whitespace-only lines are skipped. Other lines lose every
                            // space, including spaces inside names, but tabs are kept.
                            if (line.Trim().Length > 0)
                                columns.Add(line.Replace(" ", string.Empty));
                        }
                    }
                    // Stored even when empty, so a missing file is not probed again for that year.
                    _FenColumns.Add(year, columns);
                }
                return columns;
            }
        }
    }
}
