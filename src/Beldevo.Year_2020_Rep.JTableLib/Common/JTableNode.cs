/*
 * A plain data node for the table tree: a display name, the table setting in Tag, the parent split
 * table's setting in TagParent, the font size and colour, and the child nodes. Tag and TagParent
 * are typed as object, so users of the node cast them. None of the setters raise change
 * notifications, so a change made after binding doesn't reach the UI.
 */
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace Beldevo.Year_2020_Rep.JTableLib.Common
{
    /// <summary>
    /// 基表目录树节点
    /// </summary>
    public class JTableNode
    {
        /// <summary>
        /// 节点名称
        /// </summary>
        private string _NodeName;
        public string NodeName
        {
            get { return _NodeName; }
            set { _NodeName = value; }
        }

        /// <summary>
        /// 节点对应的表设置(JTableSettingItem)
        /// </summary>
        private object _Tag;
        public object Tag
        {
            get { return _Tag; }
            set { _Tag = value; }
        }

        /// <summary>
        /// 所属非同级拆分父表的设置
        /// </summary>
        private object _TagParent;
        public object TagParent
        {
            get { return _TagParent; }
            set { _TagParent = value; }
        }

        /// <summary>
        /// 字号
        /// </summary>
        private double _FontSize = 12;
        public double FontSize
        {
            get { return _FontSize; }
            set { _FontSize = value; }
        }

        /// <summary>
        /// 字体颜色
        /// </summary>
        private Brush _Foreground = Brushes.Black;
        public Brush Foreground
        {
            get { return _Foreground; }
            set { _Foreground = value; }
        }

        /// <summary>
        /// 子节点
        /// </summary>
        private ObservableCollection<JTableNode> _ChildNodes;
        public ObservableCollection<JTableNode> ChildNodes
        {
            get { return _ChildNodes; }
            set { _ChildNodes = value; }
        }
    }
}
