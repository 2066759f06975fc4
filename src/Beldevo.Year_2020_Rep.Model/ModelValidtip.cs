/*
 * Two plain carriers for validation messages. ModelValidtip identifies the unit, the table, the
 * failing cells and the split row through ZXXCFXXLB, GJCF and Reserved. jblrdbvalidtip holds only
 * a table sign and a message.
 */
namespace Beldevo.Year_2020_Rep.Model
{
    /// <summary>
    /// 校验提示
    /// </summary>
    public class ModelValidtip
    {
        /// <summary>
        /// 单位代码
        /// </summary>
        private string _DWDM;
        public string DWDM
        {
            get { return _DWDM; }
            set { _DWDM = value; }
        }

        /// <summary>
        /// 表标识
        /// </summary>
        private string _JBDM;
        public string JBDM
        {
            get { return _JBDM; }
            set { _JBDM = value; }
        }

        /// <summary>
        /// 出错单元格: 表.列, 以逗号分隔
        /// </summary>
        private string _CELLField;
        /// <summary>
        /// One string holding several cells, e.g. "T1.c5,T2.c7". Callers split it on commas and
        /// then on the dot.
        /// </summary>
        public string CELLField
        {
            get { return _CELLField; }
            set { _CELLField = value; }
        }

        /// <summary>
        /// 中小学拆分学校类别
        /// </summary>
        private short _ZXXCFXXLB;
        /// <summary>
        /// A short, while the matching zxxcfxxlb fixed column built by MappingToDatatable is long,
        /// so copying a value in needs a narrowing cast.
        /// </summary>
        public short ZXXCFXXLB
        {
            get { return _ZXXCFXXLB; }
            set { _ZXXCFXXLB = value; }
        }

        /// <summary>
        /// 非同级拆分序号
        /// </summary>
        private short _GJCF;
        /// <summary>
        /// Also a short here, although the gjcf fixed column holds long values.
        /// </summary>
        public short GJCF
        {
            get { return _GJCF; }
            set { _GJCF = value; }
        }

        /// <summary>
        /// 保留标识
        /// </summary>
        private int _Reserved;
        /// <summary>
        /// An int, while the reserved fixed column is long.
        /// </summary>
        public int Reserved
        {
            get { return _Reserved; }
            set { _Reserved = value; }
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
    }

    /// <summary>
    /// 基表录入对比提示
    /// </summary>
    public class jblrdbvalidtip
    {
        /// <summary>
        /// 表标识
        /// </summary>
        private string _JBDM;
        public string JBDM
        {
            get { return _JBDM; }
            set { _JBDM = value; }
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
    }
}
