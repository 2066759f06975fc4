/*
 * Holds one named program variable as a pair of strings. DALCode stores it as an appvar row that
 * is scoped by a dwdm value.
 */
namespace Beldevo.Model
{
    /// <summary>
    /// 程序变量
    /// </summary>
    public class ModelAPPVar
    {
        /// <summary>
        /// 变量名
        /// </summary>
        private string _KeyName;
        public string KeyName
        {
            get { return _KeyName; }
            set { _KeyName = value; }
        }

        /// <summary>
        /// 变量值
        /// </summary>
        private string _Value;
        public string Value
        {
            get { return _Value; }
            set { _Value = value; }
        }
    }
}
