/*
 * Reads and writes appvar rows keyed by keyname plus dwdm. AppVarAddOrUpdate either joins the
 * caller's transaction or opens its own connection and transaction and calls itself with them, so
 * both paths run the same update-then-insert SQL.
 */
using System;
using System.Data;
using System.Data.Common;
using Beldevo.Model;
using Beldevo.Year_2020_Rep.DataAccess.SqlHelper;
using Beldevo.Year_2020_Rep.Unity;

namespace Beldevo.Year_2020_Rep.DataAccess.Code
{
    /// <summary>
    /// 程序变量数据访问 (表 appvar: keyname, value, dwdm)
    /// </summary>
    public class DALCode : IDALCode
    {
        /// <summary>
        /// 新增或更新程序变量, trans 为 null 时在自己的事务中执行
        /// </summary>
        public void AppVarAddOrUpdate(ModelAPPVar item, DbTransaction trans, string dwdm)
        {
            // The commit happens only if the recursive call returns without throwing. An exception
            // disposes the transaction uncommitted, which rolls it back.
            if (trans == null)
            {
                using (DbConnection connection = DataBaseHelper.Manager.CreateConnection())
                using (DbTransaction own = connection.BeginTransaction())
                {
                    AppVarAddOrUpdate(item, own, dwdm);
                    own.Commit();
                }
                return;
            }
            // An update that touches zero rows means the key does not yet exist for this dwdm, so
            // an insert follows: the first save of a key inserts and later saves update.
            if (DataBaseHelper.ExecuteNonQuery("UPDATE appvar SET value=@p0 WHERE keyname=@p1 AND dwdm=@p2", trans, item.Value, item.KeyName, dwdm) == 0)
            {
                DataBaseHelper.ExecuteNonQuery("INSERT INTO appvar (value, keyname, dwdm) VALUES (@p0, @p1, @p2)", trans, item.Value, item.KeyName, dwdm);
            }
        }

        /// <summary>
        /// 读取程序变量, 没有时返回 null
        /// </summary>
        public ModelAPPVar GetAppVar(string keyName, string dwdm)
        {
            DataTable table = DataBaseHelper.ExecuteDataTable("SELECT keyname, value FROM appvar WHERE keyname=@p0 AND dwdm=@p1", keyName, dwdm);
            // Only the first matching row is read.
            if (table.Rows.Count == 0)
                return null;
            ModelAPPVar item = new ModelAPPVar();
            item.KeyName = table.Rows[0].Get<string>("keyname");
            item.Value = table.Rows[0].Get<string>("value");
            return item;
        }
    }
}
