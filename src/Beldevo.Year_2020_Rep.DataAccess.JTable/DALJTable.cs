/*
 * Ensures a unit has one row per listed table for its school-type code before import. All inserts
 * share one transaction, so either every table gets its row or, on an exception, none does.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Beldevo.Year_2020_Rep.DataAccess.SqlHelper;

namespace Beldevo.Year_2020_Rep.DataAccess.JTable
{
    /// <summary>
    /// 基表数据访问
    /// </summary>
    public class DALJTable : IDALJTable
    {
        /// <summary>
        /// 决算导入前, 保证单位在每张表中有一行数据 (zxxcfxxlb 取学校类别代码, gjcf 与 reserved 为 0)
        /// </summary>
        /// <param name="tables">表名</param>
        /// <param name="schoolInfo">XXDM, DQDM, LSGXDM, XXLBDM, CXFLDM</param>
        public void InsertJSDR(List<string> tables, List<string> schoolInfo)
        {
            using (DbConnection connection = DataBaseHelper.Manager.CreateConnection())
            using (DbTransaction trans = connection.BeginTransaction())
            {
                foreach (string table in tables)
                {
                    // The table name is formatted into the SQL and the values are bound as
                    // @p0..@p4. @p3 is used twice, so zxxcfxxlb equals xxlbdm. NOT EXISTS makes
                    // repeated calls add nothing.
                    DataBaseHelper.ExecuteNonQuery(string.Format("INSERT INTO {0} (dwdm, dqdm, lsgxdm, xxlbdm, cxfldm, zxxcfxxlb, gjcf, reserved) "
                        + "SELECT @p0, @p1, @p2, @p3, @p4, @p3, 0, 0 WHERE NOT EXISTS (SELECT 1 FROM {0} WHERE dwdm=@p0 AND zxxcfxxlb=@p3)", table),
                        trans, schoolInfo[0], schoolInfo[1], schoolInfo[2], schoolInfo[3], schoolInfo[4]);
                }
                trans.Commit();
            }
        }
    }
}
