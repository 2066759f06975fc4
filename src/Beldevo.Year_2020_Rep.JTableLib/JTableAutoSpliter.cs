/*
 * Breaks every row of a data set into its own single-row table, passes those tables to a
 * JTableCollection along with the report and mappings loaded for the current year, and then merges
 * the results back into the data set. The constructor reads the year from the user context and
 * loads the configuration once, so each call to Split reuses it. Split returns whatever the
 * collection reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Beldevo.Year_2020_Rep.Model;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
using Beldevo.Year_2020_Rep.JTableLibUnity;
using Beldevo.Year_2020_Rep.JTableLibCollection;
using Beldevo.Year_2020_Rep.Configuration;

namespace Beldevo.Year_2020_Rep.JTableLib
{
    public class JTableAutoSpliter
    {
        JTableLibUnity.Model.ModelReporter reporter;
        List<ModelJTableMapping> mappings;
        /// <summary>
        /// The constructor replaces this with the user's current year before any configuration is
        /// read.
        /// </summary>
        int year = 2015;
        public JTableAutoSpliter()
        {
            year = UserContext.Instance.CurrentYear;
            reporter = ReporterConfigratrue.ReadReport(year, Reporters.gjcf);
            mappings = ReporterConfigratrue.ReadAllMapping(year);
        }
        public bool Split(JTableSetting setting,ModelJTableDataState dataState, DataSet ds)
        {
            bool succeeded = false;

            List<DataTable> lstTable = new List<DataTable>();
            foreach (DataTable d in ds.Tables)
            {
                for (int i = 0; i < d.Rows.Count; i++)
                {
                    // Clone copies only the schema. LoadDataRow with acceptChanges true then adds
                    // the one row as Unchanged, so a table "A" with 3 rows yields three one-row
                    // tables, each named "A".
                    DataTable temp = d.Clone();
                    temp.LoadDataRow(d.Rows[i].ItemArray, true);
                    temp.TableName = d.TableName;
                    lstTable.Add(temp);
                }
            }
            // The original tables are removed so the rebuilt tables can be re-added under the same
            // names, since names within a DataSet must be unique.
            ds.Tables.Clear();

            DataTable[] arraySourceTables = lstTable.ToArray();
            {
                JTableCollection collection = new JTableCollection();
                // The setting's old values are cleared so the split starts from an empty list.
                if (setting.SettingValues.Count > 0) { setting.SettingValues.Clear(); }
                succeeded = collection.Spliter(reporter, setting, dataState, mappings, arraySourceTables);
                for (int i = 0; i < arraySourceTables.Length; i++)
                {
                    DataTable table = arraySourceTables[i];
                    // For three tables named "A", the first is added as is and the rows of the
                    // next two are loaded into it, so each name ends up as one table again.
                    if (ds.Tables.Contains(table.TableName))
                    {
                        ds.Tables[table.TableName].Load(table.CreateDataReader());
                    }
                    else
                    {
                        ds.Tables.Add(table);
                    }
                }
                return succeeded;
            }
        }
    }
}
