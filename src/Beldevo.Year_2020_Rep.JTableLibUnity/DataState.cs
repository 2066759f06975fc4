/*
 * Tracks workflow progress in the "submit_enable" app variable through one lazily created shared
 * instance. The three setters write "1" after a base-table edit, "2" after the analysis table is
 * generated and "3" after its suggestions are generated, and each skips the write when the
 * database option is ReadOnly. The checks read that value back to gate later steps and warn the
 * user with message boxes.
 */
using Beldevo.Model;
using Beldevo.Year_2020_Rep.DataAccess;
using Beldevo.Year_2020_Rep.DataAccess.Code;
using Beldevo.Year_2020_Rep.DataAccess.Fxbjy;
using Beldevo.Year_2020_Rep.Model.Enums;
using Beldevo.Year_2020_Rep.Configuration;
using System.Data.Common;
using System.Windows;
namespace Beldevo.Year_2020_Rep.JTableLibUnity
{
    public class DataState
    {
        private static DataState _instance;

        public static DataState Instance
        {
            get
            {
                // Created on first access; the class keeps no other state, so every caller shares
                // it.
                if (_instance == null)
                {
                    _instance = new DataState();
                }
                return _instance;
            }
        }

        /// <summary>
        ///基表修改
        /// </summary>

        public void jbEdit()
        {
            // In read-only mode nothing is written, so the stored stage stays as it was.
            if (!isUpdateState())
                return;
            ModelAPPVar varItem = new ModelAPPVar();
            varItem.KeyName = "submit_enable";
            varItem.Value = "1";
            DALResolver.Instance.Resolve<IDALCode>().AppVarAddOrUpdate(varItem, null, "");
        }

        /// <summary>
        /// 生成分析表
        /// </summary>

        public void fxbProduce()
        {
            if (!isUpdateState())
                return;
            ModelAPPVar varItem = new ModelAPPVar();
            varItem.KeyName = "submit_enable";
            // Overwrites any earlier stage, so if the setters are called out of order, the last
            // value written wins.
            varItem.Value = "2";
            DALResolver.Instance.Resolve<IDALCode>().AppVarAddOrUpdate(varItem, null, "");
        }

        /// <summary>
        /// 生成分析表建议
        /// </summary>

        public void fxbJYProduce()
        {
            if (!isUpdateState())
                return;
            ModelAPPVar varItem = new ModelAPPVar();
            varItem.KeyName = "submit_enable";
            varItem.Value = "3";
            DALResolver.Instance.Resolve<IDALCode>().AppVarAddOrUpdate(varItem, null, "");
        }

        /// <summary>
        /// 检测是否可修改数据
        /// </summary>

        public bool isUpdateState()
        {
            // Every option other than ReadOnly counts as writable.
            if (UserContext.Instance.DataBaseOption != DataBaseOptions.ReadOnly)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 检测分析表建议是否已生成
        /// </summary>

        public bool isFxbjyEnabled()
        {
            ModelAPPVar item = DALResolver.Instance.Resolve<IDALCode>().GetAppVar("submit_enable", "");
            // Only the exact value "3" counts; a missing variable, "1" or "2" returns false.
            if (item != null && item.Value.Equals("3"))
                return true;
            else
                return false;
        }

        /// <summary>
        /// 检测数据状态
        /// </summary>
        
        public bool isJY()
        {
            // The checks run in order and stop at the first failure, each showing its own prompt.
            if (!DALResolver.Instance.Resolve<IDALFxbjy>().lastYearHasData(UserContext.Instance.CurrentYear))
            {
                MessageBox.Show("上年分析表没有数据，请核实！", "提示");
                return false;
            }

            ModelAPPVar item = DALResolver.Instance.Resolve<IDALCode>().GetAppVar("submit_enable", "");
            if (item == null)
            {
                MessageBox.Show("可能没有基表数据，请核实！", "提示");
                return false;
            }
            // "1" means the base table changed after the last analysis run. "2", "3" or any other
            // value passes: for example, "2" gives true here but false from isFxbjyEnabled.
            if (item != null && item.Value.Equals("1"))
            {
                MessageBox.Show("基表数据发生变动，请生成分析表！", "提示");
                return false;
            }

            return true;
        }
    }
}
