using System;
using System.Collections.Generic;

namespace Beldevo.Year_2020_Rep.DataAccess.JTable
{
    /// <summary>
    /// 基表数据访问
    /// </summary>
    public interface IDALJTable
    {
        /// <summary>
        /// 决算导入前, 保证单位在每张表中有一行数据
        /// </summary>
        /// <param name="tables">表名</param>
        /// <param name="schoolInfo">XXDM, DQDM, LSGXDM, XXLBDM, CXFLDM</param>
        void InsertJSDR(List<string> tables, List<string> schoolInfo);
    }
}
