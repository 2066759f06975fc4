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
        int year = 2015;
        public JTableAutoSpliter()
        {
            year = UserContext.Instance.CurrentYear;
            reporter = ReporterConfigratrue.ReadReport(year, Reporters.gjcf);
            mappings = ReporterConfigratrue.ReadAllMapping(year);
        }
        public bool Split(JTableSetting jtable,ModelJTableDataState dataState, DataSet ds)
        {
            bool b = false;

            List<DataTable> lstTable = new List<DataTable>();
            foreach (DataTable d in ds.Tables)
            {
                for (int i = 0; i < d.Rows.Count; i++)
                {
                    DataTable temp = d.Clone();
                    temp.LoadDataRow(d.Rows[i].ItemArray, true);
                    temp.TableName = d.TableName;
                    lstTable.Add(temp);
                }
            }
            ds.Tables.Clear();

            DataTable[] arraySourceTables = lstTable.ToArray();
            {
                JTableCollection collection = new JTableCollection();
                if (jtable.SettingValues.Count > 0) { jtable.SettingValues.Clear(); }
                b = collection.Spliter(reporter, jtable, dataState, mappings, arraySourceTables);
                for (int i = 0; i < arraySourceTables.Length; i++)
                {
                    DataTable table = arraySourceTables[i];
                    if (ds.Tables.Contains(table.TableName))
                    {
                        ds.Tables[table.TableName].Load(table.CreateDataReader());
                    }
                    else
                    {
                        ds.Tables.Add(table);
                    }
                }
                return b;
            }
        }
    }
}
