/*
 * Event data for a changed table cell. The constructor fills all six properties at once, and each
 * one stays settable afterwards, so handlers can read or overwrite them. No argument is checked,
 * so null values pass through unchanged.
 */
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;

using System;






namespace Beldevo.Year_2020_Rep.JTableLib.Common

{
    /// <summary>

    /// JTable 数据改变事件

    /// </summary>

    public class JTableCellValueChanged : EventArgs

    {



        /// <summary>

        /// JTable 数据改变构造函数

        /// </summary>

        /// <param name="originalSource">引发此事件的元素</param>

        /// <param name="setting"> 改变的单元格所在的表格的配置</param>

        /// <param name="item"> 改变的单元格的映射规则</param>

        /// <param name="newValue"> 新值 </param>

        /// <param name="isMonitor"> 此变动是否计入管理日志</param>

        public JTableCellValueChanged(object originalSource, JTableSettingItem setting, ModelJTableMappingItem item, object newValue, bool isMonitor, object tag)

        {

            // Each argument is copied one to one through its setter. The tag argument has no doc
            // entry and ends up in Tag.
            OriginalSource = originalSource;

            Setting = setting;

            Item = item;

            NewValue = newValue;

            IsMonitor = isMonitor;

            Tag = tag;

        }



        /// <summary>
        /// IsMonitor comes from isMonitor and tells whether this change counts toward the
        /// management log; this class only stores it.
        /// </summary>
        private bool _IsMonitor;

        public bool IsMonitor

        {

            get { return _IsMonitor; }

            set { _IsMonitor = value; }

        }



        private ModelJTableMappingItem _Item;

        public ModelJTableMappingItem Item

        {

            get { return _Item; }

            set { _Item = value; }

        }



        private object _NewValue;

        public object NewValue

        {

            get { return _NewValue; }

            set { _NewValue = value; }

        }



        private object _OriginalSource;

        public object OriginalSource

        {

            get { return _OriginalSource; }

            set { _OriginalSource = value; }

        }



        private JTableSettingItem _Setting;

        public JTableSettingItem Setting

        {

            get { return _Setting; }

            set { _Setting = value; }

        }



        /// <summary>
        /// Tag holds the extra object passed as the last constructor argument, and nothing in this
        /// class reads it.
        /// </summary>
        private object _Tag;

        public object Tag

        {

            get { return _Tag; }

            set { _Tag = value; }

        }



    }



}
