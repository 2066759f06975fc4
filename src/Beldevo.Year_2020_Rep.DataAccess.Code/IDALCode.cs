using System;
using System.Data.Common;
using Beldevo.Model;

namespace Beldevo.Year_2020_Rep.DataAccess.Code
{
    /// <summary>
    /// 程序变量数据访问
    /// </summary>
    public interface IDALCode
    {
        /// <summary>
        /// 新增或更新程序变量
        /// </summary>
        void AppVarAddOrUpdate(ModelAPPVar item, DbTransaction trans, string dwdm);

        /// <summary>
        /// 读取程序变量, 没有时返回 null
        /// </summary>
        ModelAPPVar GetAppVar(string keyName, string dwdm);
    }
}
