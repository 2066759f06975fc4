/*
 * Holds one school's codes and its institution count. The classification codes are shorts, while
 * the matching fixed columns that MappingToDatatable builds are long, so copying from such a table
 * needs a narrowing cast. The properties do no checks.
 */
namespace Beldevo.Year_2020_Rep.Model
{
    /// <summary>
    /// 学校信息
    /// </summary>
    public class ModelSchoolInfo
    {
        /// <summary>
        /// 学校(单位)代码
        /// </summary>
        private string _XXDM;
        public string XXDM
        {
            get { return _XXDM; }
            set { _XXDM = value; }
        }

        /// <summary>
        /// 地区代码
        /// </summary>
        private string _DQDM;
        public string DQDM
        {
            get { return _DQDM; }
            set { _DQDM = value; }
        }

        /// <summary>
        /// 隶属关系代码
        /// </summary>
        private short _LSGXDM;
        /// <summary>
        /// LSGXDM, XXLBDM and CXFLDM are shorts, so values above 32767 cannot be stored.
        /// </summary>
        public short LSGXDM
        {
            get { return _LSGXDM; }
            set { _LSGXDM = value; }
        }

        /// <summary>
        /// 学校类别代码
        /// </summary>
        private short _XXLBDM;
        public short XXLBDM
        {
            get { return _XXLBDM; }
            set { _XXLBDM = value; }
        }

        /// <summary>
        /// 城乡分类代码
        /// </summary>
        private short _CXFLDM;
        public short CXFLDM
        {
            get { return _CXFLDM; }
            set { _CXFLDM = value; }
        }

        /// <summary>
        /// 机构数
        /// </summary>
        private int _JGS;
        /// <summary>
        /// An int that reads as 0 when never set.
        /// </summary>
        public int JGS
        {
            get { return _JGS; }
            set { _JGS = value; }
        }
    }
}
