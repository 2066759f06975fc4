using System;
using System.Text.RegularExpressions;

namespace Beldevo.Year_2020_Rep.FormulaService
{
    /// <summary>
    /// 校验公式 (jtable/{年度}/validate.xml 中的一条)
    /// </summary>
    public class ModelValidateFormula
    {
        /// <summary>
        /// 逐行校验的表 (提示的表标识)
        /// </summary>
        private string _Table;
        public string Table
        {
            get { return _Table; }
            set { _Table = value; }
        }

        /// <summary>
        /// 适用的拆分模式 (ZXXCFMode+1), 逗号分隔, 空表示全部
        /// </summary>
        private string _Modes;
        public string Modes
        {
            get { return _Modes; }
            set { _Modes = value; }
        }

        /// <summary>
        /// 出错时标记的单元格: 表.列, 以逗号分隔
        /// </summary>
        private string _Cells;
        public string Cells
        {
            get { return _Cells; }
            set { _Cells = value; }
        }

        /// <summary>
        /// 提示信息
        /// </summary>
        private string _Message;
        public string Message
        {
            get { return _Message; }
            set { _Message = value; }
        }

        /// <summary>
        /// 公式, 参数为 表.列, 上年数据为 sn.表.列, 另有 lsgxdm、xxlbdm; 结果为 true 表示通过
        /// </summary>
        private string _Formula;
        public string Formula
        {
            get { return _Formula; }
            set { _Formula = value; }
        }

        /// <summary>
        /// 本轮校验中尚未执行
        /// </summary>
        private bool _CanRun = true;
        public bool CanRun
        {
            get { return _CanRun; }
            set { _CanRun = value; }
        }

        /// <summary>
        /// 公式用到上年数据
        /// </summary>
        public bool UseLastYear
        {
            get { return _Formula != null && Regex.IsMatch(_Formula, @"(?<![\w.])sn\.", RegexOptions.IgnoreCase); }
        }

        /// <summary>
        /// 是否适用于该拆分模式
        /// </summary>
        public bool IsForMode(int mode)
        {
            if (string.IsNullOrWhiteSpace(_Modes))
                return true;
            return Array.Exists(_Modes.Split(','), m => m.Trim() == mode.ToString());
        }
    }
}
