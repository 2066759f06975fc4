/*
 * Starts a WPF application that shows one unit's table view for 2020 in a window. Main first fills
 * the shared UserContext, ConnectionManager and JTableContext singletons, because the view and the
 * data layer read these globals when they load. It then builds the unit's JTableSetting, attaches
 * a last-year comparer whose loading is deferred through initLastData, loads the view and runs it
 * as the window content.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using Beldevo.Year_2020_Rep.Configuration;
using Beldevo.Year_2020_Rep.DataAccess;
using Beldevo.Year_2020_Rep.JTableLib;
using Beldevo.Year_2020_Rep.JTableLib.Common;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
using Beldevo.Year_2020_Rep.Model;
using Beldevo.Year_2020_Rep.Model.Enums;

namespace Beldevo.Year_2020_Rep.JTableLib.Example
{
    /// <summary>
    /// 示例宿主: 设置用户上下文与数据层, 在窗口中显示一个单位的 2020 年基表
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// WPF requires the UI thread to be a single-threaded apartment; creating Application or
        /// Window on any other thread throws.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            Application application = new Application();
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            UserContext.Instance.CurrentYear = 2020;
            UserContext.Instance.DataBaseOption = DataBaseOptions.SQLiteDB;
            UserContext.Instance.CurrentYearConfigPath = Path.Combine(baseDirectory, "jtable", "2020");
            UserContext.Instance.Version = "2020.1";
            UserContext.Instance.HorizontalPaperType = "A4";
            // LastDataBase is a file name that setting_jbdbyy.LastDataBaseFile combines with the
            // program directory, not with the folder of the current database.
            UserContext.Instance.ComparSetting = new ModelComparedSetting() { LastDataBase = "datalastyear.db3", LastDataFile = string.Empty };
            UserContext.Instance.Account = new ModelAccount() { DWDM = "110101001", DQDM = "110101", Type = AccountTypeOptions.行政 };
            // The string uses the form SetConnectionString parses. FailIfMissing=false becomes
            // ReadWriteCreate, so the first CreateConnection creates the file and its tables.
            // New=True is dropped.
            ConnectionManager.Instance.SetConnectionString(string.Format("Data Source={0};New=True;Pooling=true;FailIfMissing=false",
                Path.Combine(baseDirectory, "110101001_2020.db3")));
            JTableContext.Instance.DataAchieve = new DataAchieve();

            JTableSetting setting = new JTableSetting()
            {
                DWDM = "110101001",
                DWMC = "示例区教育局",
                DQDM = "110101",
                DQMC = "示例区",
                LSGXDM = 14,
                LSGX = "区县",
                XXLBDM = 0,
                XXLB = "教育行政单位",
                JGS = 1
            };
            JTableView view = new JTableView();
            view.JTableDataComparer = new JTableLastYearComparer();
            // The lambda runs only when the view invokes it, so
            // JTableContext.Instance.ReporterSetting is read at that moment, not here. Distinct
            // passes each data table name once even when several tables share it.
            view.initLastData = () => view.JTableDataComparer.Load(setting,
                JTableContext.Instance.ReporterSetting.Tables.Select(table => table.DataTableName).Distinct().ToArray());
            view.Load(2020, setting);
            Window window = new Window() { Title = "2020 基表", Width = 1200, Height = 800, Content = view };
            application.Run(window);
        }
    }
}
