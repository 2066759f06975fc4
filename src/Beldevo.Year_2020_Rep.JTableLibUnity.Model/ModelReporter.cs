/*
 * Describes report configuration as plain objects. A config holds reporters, and each reporter
 * lists its tables and three kinds of rules. A copy rule names a source and a target table cell.
 * Calculate and trigger rules each wrap a ModelRule, a formula string with a list of table and
 * cell parameters; a calculate rule also names a target cell, while a trigger names an action.
 * Every list property starts empty except Calculates and Triggers, which stay null until assigned,
 * so those two need a null check before they are enumerated.
 */
using System;
using System.Collections.Generic;
using Beldevo.Year_2020_Rep.JTableLibUnity;

namespace Beldevo.Year_2020_Rep.JTableLibUnity.Model
{
    /// <summary>
    /// 报表配置
    /// </summary>
    public class ModelReporterConfig
    {
        /// <summary>
        /// 报表集合
        /// </summary>
        private List<ModelReporter> _Reporters = new List<ModelReporter>();
        /// <summary>
        /// Starts empty; the setter swaps the whole list reference instead of copying its items.
        /// </summary>
        public List<ModelReporter> Reporters
        {
            get { return _Reporters; }
            set { _Reporters = value; }
        }
    }

    /// <summary>
    /// 报表 (一组表及其规则)
    /// </summary>
    public class ModelReporter
    {
        /// <summary>
        /// 报表标识
        /// </summary>
        private Reporters _Sign;
        public Reporters Sign
        {
            get { return _Sign; }
            set { _Sign = value; }
        }

        /// <summary>
        /// 报表名称
        /// </summary>
        private string _Name;
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        /// <summary>
        /// 表集合
        /// </summary>
        private List<ModelReporterItem> _Tables = new List<ModelReporterItem>();
        public List<ModelReporterItem> Tables
        {
            get { return _Tables; }
            set { _Tables = value; }
        }

        /// <summary>
        /// 复制规则
        /// </summary>
        private List<ModelCopy> _Copys = new List<ModelCopy>();
        /// <summary>
        /// Empty by default, so a reporter with no copy rules can still be enumerated directly.
        /// </summary>
        public List<ModelCopy> Copys
        {
            get { return _Copys; }
            set { _Copys = value; }
        }

        /// <summary>
        /// 计算规则
        /// </summary>
        private List<ModelCalculate> _Calculates;
        /// <summary>
        /// Has no initializer, unlike Tables and Copys, so it is null until it is assigned.
        /// </summary>
        public List<ModelCalculate> Calculates
        {
            get { return _Calculates; }
            set { _Calculates = value; }
        }

        /// <summary>
        /// 触发规则
        /// </summary>
        private List<ModelTrigger> _Triggers;
        /// <summary>
        /// Also null until assigned; null and an empty list both hold no triggers, but only the
        /// list can be enumerated.
        /// </summary>
        public List<ModelTrigger> Triggers
        {
            get { return _Triggers; }
            set { _Triggers = value; }
        }
    }

    /// <summary>
    /// 报表中的表
    /// </summary>
    public class ModelReporterItem
    {
        /// <summary>
        /// 表标识
        /// </summary>
        private string _Sign;
        public string Sign
        {
            get { return _Sign; }
            set { _Sign = value; }
        }

        /// <summary>
        /// 表名称
        /// </summary>
        private string _Name;
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        /// <summary>
        /// 数据表名
        /// </summary>
        private string _DataTableName;
        public string DataTableName
        {
            get { return _DataTableName; }
            set { _DataTableName = value; }
        }

        /// <summary>
        /// 是否非同级拆分表
        /// </summary>
        private bool _IsGJCF;
        public bool IsGJCF
        {
            get { return _IsGJCF; }
            set { _IsGJCF = value; }
        }
    }

    /// <summary>
    /// 复制规则: 源单元格的值复制到目标单元格
    /// </summary>
    public class ModelCopy
    {
        private string _FromTable;
        /// <summary>
        /// The value comes from the FromTable and FromCell pair and goes to the ToTable and ToCell
        /// pair; all four are plain strings and start as null.
        /// </summary>
        public string FromTable
        {
            get { return _FromTable; }
            set { _FromTable = value; }
        }

        private string _FromCell;
        public string FromCell
        {
            get { return _FromCell; }
            set { _FromCell = value; }
        }

        private string _ToTable;
        public string ToTable
        {
            get { return _ToTable; }
            set { _ToTable = value; }
        }

        private string _ToCell;
        public string ToCell
        {
            get { return _ToCell; }
            set { _ToCell = value; }
        }
    }

    /// <summary>
    /// 规则公式
    /// </summary>
    public class ModelRule
    {
        /// <summary>
        /// 公式
        /// </summary>
        private string _Formula;
        public string Formula
        {
            get { return _Formula; }
            set { _Formula = value; }
        }

        /// <summary>
        /// 参数
        /// </summary>
        private List<ModelRuleParameter> _Parameters = new List<ModelRuleParameter>();
        /// <summary>
        /// Starts empty; each parameter keeps its table and its cell as separate strings rather
        /// than a single table.cell text.
        /// </summary>
        public List<ModelRuleParameter> Parameters
        {
            get { return _Parameters; }
            set { _Parameters = value; }
        }
    }

    /// <summary>
    /// 规则参数: 表.列
    /// </summary>
    public class ModelRuleParameter
    {
        private string _Table;
        public string Table
        {
            get { return _Table; }
            set { _Table = value; }
        }

        private string _Cell;
        public string Cell
        {
            get { return _Cell; }
            set { _Cell = value; }
        }
    }

    /// <summary>
    /// 计算规则: 公式结果写入目标单元格
    /// </summary>
    public class ModelCalculate
    {
        private ModelRule _Rule;
        /// <summary>
        /// No default rule is created, so it stays null until assigned.
        /// </summary>
        public ModelRule Rule
        {
            get { return _Rule; }
            set { _Rule = value; }
        }

        private string _ValueToTable;
        /// <summary>
        /// The target has the same table-and-cell shape as a copy rule's target.
        /// </summary>
        public string ValueToTable
        {
            get { return _ValueToTable; }
            set { _ValueToTable = value; }
        }

        private string _ValueToCell;
        public string ValueToCell
        {
            get { return _ValueToCell; }
            set { _ValueToCell = value; }
        }
    }

    /// <summary>
    /// 触发规则: 公式成立时执行动作
    /// </summary>
    public class ModelTrigger
    {
        private ModelRule _Rule;
        /// <summary>
        /// Like ModelCalculate.Rule, this stays null until assigned.
        /// </summary>
        public ModelRule Rule
        {
            get { return _Rule; }
            set { _Rule = value; }
        }

        /// <summary>
        /// 触发动作: gjcf / askgjcf
        /// </summary>
        private string _Action;
        /// <summary>
        /// Stored as a plain string, not an enum, so any text read from configuration is accepted
        /// here.
        /// </summary>
        public string Action
        {
            get { return _Action; }
            set { _Action = value; }
        }
    }
}
