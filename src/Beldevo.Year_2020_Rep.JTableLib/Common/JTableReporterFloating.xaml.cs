/*
 * Code-behind for a floating editor of four reporter fields, which are held as dependency
 * properties so the XAML can bind to them. The constructor fills them from the event args when
 * these are given, and otherwise from the shared JTableContext data state. The data state has no
 * date, so in that case TBRQ keeps its default. Submit writes three fields back to the data state,
 * raises ReporterInfoChanged with all four, and then hides the box. Cancel only hides it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Beldevo.Year_2020_Rep.JTableLib.Common
{
    /// <summary>
    /// 填报人信息浮动框：编辑单位负责人、填报人、联系方式、填报日期
    /// </summary>
    public partial class JTableReporterFloating : UserControl
    {
        /// <summary>
        /// 关闭浮动框
        /// </summary>
        public event HidWindow hidWid;

        public static readonly DependencyProperty FZRProperty = DependencyProperty.Register("FZR", typeof(string), typeof(JTableReporterFloating), new UIPropertyMetadata(""));
        public static readonly DependencyProperty TBRProperty = DependencyProperty.Register("TBR", typeof(string), typeof(JTableReporterFloating), new UIPropertyMetadata(""));
        public static readonly DependencyProperty LXFSProperty = DependencyProperty.Register("LXFS", typeof(string), typeof(JTableReporterFloating), new UIPropertyMetadata(""));
        /// <summary>
        /// This default is a DateTime.Today value taken once, when the property is registered. It
        /// is therefore the day the type was first used, not the day the box opens.
        /// </summary>
        public static readonly DependencyProperty TBRQProperty = DependencyProperty.Register("TBRQ", typeof(DateTime), typeof(JTableReporterFloating), new UIPropertyMetadata(DateTime.Today));

        /// <param name="e">表格中现有的填报人信息；为空时取当前数据状态中的信息</param>
        public JTableReporterFloating(ReporterInfoChangeEventArgs e)
        {
            InitializeComponent();
            // Event args take priority over the data state, and the date is only ever filled from
            // event args.
            if (e != null)
            {
                FZR = e.fzr;
                TBR = e.tbr;
                LXFS = e.lxfs;
                TBRQ = e.tbrq;
            }
            else if (JTableContext.Instance.DataState != null)
            {
                FZR = JTableContext.Instance.DataState.FZR;
                TBR = JTableContext.Instance.DataState.TBR;
                LXFS = JTableContext.Instance.DataState.TEL;
            }
        }

        /// <summary>
        /// 单位负责人
        /// </summary>
        public string FZR
        {
            get { return (string)GetValue(FZRProperty); }
            set { SetValue(FZRProperty, value); }
        }

        /// <summary>
        /// 填报人
        /// </summary>
        public string TBR
        {
            get { return (string)GetValue(TBRProperty); }
            set { SetValue(TBRProperty, value); }
        }

        /// <summary>
        /// 联系方式
        /// </summary>
        public string LXFS
        {
            get { return (string)GetValue(LXFSProperty); }
            set { SetValue(LXFSProperty, value); }
        }

        /// <summary>
        /// 填报日期
        /// </summary>
        public DateTime TBRQ
        {
            get { return (DateTime)GetValue(TBRQProperty); }
            set { SetValue(TBRQProperty, value); }
        }

        private void submit_Click(object sender, RoutedEventArgs e)
        {
            // TBRQ is not stored in the data state; it only travels through the raised event.
            if (JTableContext.Instance.DataState != null)
            {
                JTableContext.Instance.DataState.FZR = FZR;
                JTableContext.Instance.DataState.TBR = TBR;
                JTableContext.Instance.DataState.TEL = LXFS;
            }
            //写回各表的填报人信息单元格
            JTableContext.Instance.RaiseReporterInfoChanged(this, FZR, TBR, LXFS, TBRQ);
            // The change event is raised even when there is no data state to update.
            Hide();
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void Hide()
        {
            // Collapsing the parent element hides the whole floating box; if the parent isn't a
            // FrameworkElement, only hidWid is raised.
            FrameworkElement host = this.Parent as FrameworkElement;
            if (host != null)
            {
                host.Visibility = Visibility.Collapsed;
            }
            if (hidWid != null)
            {
                hidWid();
            }
        }
    }
}
