/*
 * Reads each year's report configuration from jtable/{year} under the application base directory.
 * reporter.xml lists the reports with their tables, copy rules, calculations and triggers, and one
 * XML file per table gives its cell mapping. The path helpers feed both readers. ReadAllMapping
 * scans every XML file in the folder and keeps those whose root is "mapping". MappingToDatatable
 * turns a mapping into an empty DataTable schema. Nothing is cached, so every call reloads and
 * reparses the files from disk.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;

namespace Beldevo.Year_2020_Rep.JTableLibUnity
{
    /// <summary>
    /// 报表配置读取: 报表配置文件 jtable/{年度}/reporter.xml, 表映射文件 jtable/{年度}/{表标识}.xml
    /// </summary>
    public static class ReporterConfigratrue
    {
        /// <summary>
        /// Logs the path of each report or mapping file as it is read.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(ReporterConfigratrue));

        /// <summary>
        /// 固定列: 单位、拆分标识与填报人信息
        /// </summary>
        private static readonly string[] FixedColumns = { "dwdm", "dqdm", "lsgxdm", "xxlbdm", "cxfldm", "zxxcfxxlb", "gjcf", "reserved", "sourcedqdm", "sourcelsgxdm", "tbr", "fzr", "lxfs", "bzsm", "tbrq" };

        /// <summary>
        /// 固定列中的文本列, 其余为整数列
        /// </summary>
        private static readonly string[] TextColumns = { "dwdm", "dqdm", "sourcedqdm", "tbr", "fzr", "lxfs", "bzsm", "tbrq" };

        #region 路径

        /// <summary>
        /// 年度报表配置目录 (存放表映射文件和模板)
        /// </summary>
        public static string GetReprotXMLFolder(int year)
        {
            // Resolves to {BaseDirectory}/jtable/{year}, with the year written in plain integer
            // form.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "jtable", year.ToString());
        }

        /// <summary>
        /// 年度报表配置文件
        /// </summary>
        public static string GetReprotXMLPath(int year)
        {
            return Path.Combine(GetReprotXMLFolder(year), "reporter.xml");
        }

        #endregion

        #region 报表

        /// <summary>
        /// 读取年度报表配置中的一个报表
        /// </summary>
        public static ModelReporter ReadReport(int year, Reporters r)
        {
            // Parses the whole reporter.xml on every call. Find returns null when no report
            // carries the requested sign.
            return ReadReport(GetReprotXMLPath(year)).Reporters.Find(item => item.Sign == r);
        }

        /// <summary>
        /// 读取报表配置文件
        /// </summary>
        public static ModelReporterConfig ReadReport(string path)
        {
            log.Debug("读取报表配置: " + path);
            ModelReporterConfig config = new ModelReporterConfig();
            // Only direct "reporter" children of the root are read. Enum.Parse is case-sensitive
            // and throws when the sign attribute is missing or does not name a Reporters member.
            foreach (XElement e in XDocument.Load(path).Root.Elements("reporter"))
            {
                ModelReporter reporter = new ModelReporter();
                reporter.Sign = (Reporters)Enum.Parse(typeof(Reporters), (string)e.Attribute("sign"));
                reporter.Name = (string)e.Attribute("name");
                // Chaining Elements flattens the table entries of every "tables" element. When
                // there is none the result is an empty list, not null. A missing isgjcf attribute
                // means false.
                reporter.Tables = e.Elements("tables").Elements("table").Select(t => new ModelReporterItem()
                {
                    Sign = (string)t.Attribute("sign"),
                    Name = (string)t.Attribute("name"),
                    DataTableName = (string)t.Attribute("datatablename"),
                    IsGJCF = ((bool?)t.Attribute("isgjcf")).GetValueOrDefault()
                }).ToList();
                // As with tables, this gives an empty list when there is no "copys" element.
                reporter.Copys = e.Elements("copys").Elements("copy").Select(c => new ModelCopy()
                {
                    FromTable = (string)c.Attribute("fromtable"),
                    FromCell = (string)c.Attribute("fromcell"),
                    ToTable = (string)c.Attribute("totable"),
                    ToCell = (string)c.Attribute("tocell")
                }).ToList();
                // Unlike Tables and Copys, Calculates is assigned only when the element exists.
                // When it is absent the property keeps whatever the new ModelReporter holds.
                if (e.Element("calculates") != null)
                {
                    reporter.Calculates = e.Element("calculates").Elements("calculate").Select(c => new ModelCalculate()
                    {
                        Rule = ReadRule(c.Element("rule")),
                        ValueToTable = (string)c.Attribute("valuetotable"),
                        ValueToCell = (string)c.Attribute("valuetocell")
                    }).ToList();
                }
                // Triggers follow the same rule as Calculates: the property is assigned only when
                // a "triggers" element is present.
                if (e.Element("triggers") != null)
                {
                    reporter.Triggers = e.Element("triggers").Elements("trigger").Select(t => new ModelTrigger()
                    {
                        Rule = ReadRule(t.Element("rule")),
                        Action = (string)t.Attribute("action")
                    }).ToList();
                }
                config.Reporters.Add(reporter);
            }
            return config;
        }

        /// <summary>
        /// Expects a "rule" child. A calculate or trigger without one passes null here, and
        /// e.Attribute then throws. Parameters keep their document order, which a formula may
        /// depend on.
        /// </summary>
        private static ModelRule ReadRule(XElement e)
        {
            ModelRule rule = new ModelRule();
            rule.Formula = (string)e.Attribute("formula");
            rule.Parameters = e.Elements("parameter").Select(p => new ModelRuleParameter()
            {
                Table = (string)p.Attribute("table"),
                Cell = (string)p.Attribute("cell")
            }).ToList();
            return rule;
        }

        #endregion

        #region 表映射

        /// <summary>
        /// 读取年度的全部表映射
        /// </summary>
        public static List<ModelJTableMapping> ReadAllMapping(int year)
        {
            return ReadAllMapping(GetReprotXMLFolder(year));
        }

        /// <summary>
        /// 读取目录中的全部表映射 (根元素为 mapping 的 xml 文件, 按文件名排序)
        /// </summary>
        public static List<ModelJTableMapping> ReadAllMapping(string folder)
        {
            List<ModelJTableMapping> mappings = new List<ModelJTableMapping>();
            // The ordinal sort gives a stable, culture-independent order. Uppercase names come
            // before lowercase, so "B.xml" comes before "a.xml".
            foreach (string file in Directory.GetFiles(folder, "*.xml").OrderBy(f => f, StringComparer.Ordinal))
            {
                XDocument doc = XDocument.Load(file);
                // Files whose root is not "mapping" are skipped. The comparison uses the local
                // name with no namespace, so a root in an XML namespace would not match.
                if (doc.Root.Name == "mapping")
                {
                    mappings.Add(ReadMapping(doc.Root));
                }
            }
            return mappings;
        }

        /// <summary>
        /// 读取年度中一张表的映射
        /// </summary>
        public static ModelJTableMapping GetMapping(int year, string sign)
        {
            // Loads {sign}.xml from the year folder directly. Unlike ReadAllMapping, it does not
            // check that the root is "mapping".
            return ReadMapping(Path.Combine(GetReprotXMLFolder(year), sign + ".xml"));
        }

        /// <summary>
        /// 读取表映射文件
        /// </summary>
        public static ModelJTableMapping ReadMapping(string xmlPath)
        {
            log.Debug("读取表映射: " + xmlPath);
            return ReadMapping(XDocument.Load(xmlPath).Root);
        }

        /// <summary>
        /// Shared by both public readers. Each optional integer attribute falls back to the value
        /// the new model already has. A present but non-integer attribute throws FormatException
        /// from the cast.
        /// </summary>
        private static ModelJTableMapping ReadMapping(XElement e)
        {
            ModelJTableMapping mapping = new ModelJTableMapping();
            mapping.Sign = (string)e.Attribute("sign");
            mapping.Name = (string)e.Attribute("name");
            mapping.TemplatePath = (string)e.Attribute("template");
            mapping.JGSCell = (string)e.Attribute("jgscell");
            // For example, a mapping without frozenrowbeginindex leaves FrozenRowBeginIndex at its
            // constructed value, and "frozenrowbeginindex='3'" sets it to 3.
            mapping.FrozenRowBeginIndex = ((int?)e.Attribute("frozenrowbeginindex")) ?? mapping.FrozenRowBeginIndex;
            mapping.FrozenRowCount = ((int?)e.Attribute("frozenrowcount")) ?? mapping.FrozenRowCount;
            mapping.FrozenColumnCount = ((int?)e.Attribute("frozencolumncount")) ?? mapping.FrozenColumnCount;
            mapping.HiddenColumnBeginIndex = ((int?)e.Attribute("hiddencolumnbeginindex")) ?? mapping.HiddenColumnBeginIndex;
            mapping.HiddenColumnEndIndex = ((int?)e.Attribute("hiddencolumnendindex")) ?? mapping.HiddenColumnEndIndex;
            mapping.HiddenRowBeginIndex = ((int?)e.Attribute("hiddenrowbeginindex")) ?? mapping.HiddenRowBeginIndex;
            mapping.HiddenRowEndIndex = ((int?)e.Attribute("hiddenrowendindex")) ?? mapping.HiddenRowEndIndex;
            // "3, 5,7" gives [3, 5, 7]. When the attribute is absent, HiddenRows becomes an empty
            // list rather than null.
            int[] hiddenRows = ToPosition((string)e.Attribute("hiddenrows"));
            mapping.HiddenRows = hiddenRows == null ? new List<int>() : hiddenRows.ToList();
            // One item per "item" element. The option attribute is parsed case-sensitively and
            // accepts member names, including the aliases, or numbers such as "3". A missing
            // option throws. A missing datacell means false and a missing rate means 0. The org
            // and excel positions are kept both as raw text and as parsed arrays, and each array
            // is null when its attribute is absent.
            mapping.Items = e.Elements("item").Select(i => new ModelJTableMappingItem()
            {
                Sign = (string)i.Attribute("sign"),
                Title = (string)i.Attribute("title"),
                DataColumnName = (string)i.Attribute("column"),
                DataOption = (ReadWriteOptions)Enum.Parse(typeof(ReadWriteOptions), (string)i.Attribute("option")),
                IsDataCell = ((bool?)i.Attribute("datacell")).GetValueOrDefault(),
                Rate = ((int?)i.Attribute("rate")).GetValueOrDefault(),
                OrgPos = (string)i.Attribute("org"),
                OrgPosition = ToPosition((string)i.Attribute("org")),
                ExcelPos = (string)i.Attribute("excel"),
                ExcelPosition = ToPosition((string)i.Attribute("excel"))
            }).ToList();
            return mapping;
        }

        /// <summary>
        /// "行,列" 转为 {行, 列} (隐藏行 "1,2,3" 同样); 空时为 null
        /// </summary>
        private static int[] ToPosition(string text)
        {
            // Only null or "" return null. A whitespace-only value reaches int.Parse and throws.
            // The number of parts is not checked, so "12, 4" gives [12, 4] and "7" gives [7].
            if (string.IsNullOrEmpty(text))
                return null;
            return text.Split(',').Select(s => int.Parse(s.Trim())).ToArray();
        }

        /// <summary>
        /// 按表映射生成空数据表: 表名为表标识(即数据表名), 读/读公式/写项各一列, 另加 RecordID 和固定列
        /// </summary>
        public static DataTable MappingToDatatable(ModelJTableMapping mapping)
        {
            // The table name is the mapping's sign, and the table starts with no rows.
            DataTable table = new DataTable(mapping.Sign);
            // RecordID is always the first column and holds long values.
            table.Columns.Add("RecordID", typeof(long));
            foreach (string column in FixedColumns)
            {
                table.Columns.Add(column, TextColumns.Contains(column) ? typeof(string) : typeof(long));
            }
            foreach (ModelJTableMappingItem item in mapping.Items)
            {
                // Hidden items get no column. When several items share a column name, only the
                // first adds it, and that item's IsDataCell picks the type. A name that matches
                // RecordID or a fixed column is not added again.
                if (item.DataOption != ReadWriteOptions.Hide && !table.Columns.Contains(item.DataColumnName))
                {
                    // Data cells get long columns and all other items get string columns.
                    table.Columns.Add(item.DataColumnName, item.IsDataCell ? typeof(long) : typeof(string));
                }
            }
            return table;
        }

        #endregion
    }
}
