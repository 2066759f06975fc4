/*
 * A read-only JTable that shows one table's template from a mapping and turns cell clicks into the
 * mapping item at that cell. Single clicks and double clicks both go through FindItem, which
 * matches the clicked row and column against each item's ExcelPosition. An event is raised only
 * when an item is found and a handler is attached. Init hides the base method so that a mapping
 * already shown is disposed before the new one is loaded.
 */
using System;
using GrapeCity.Windows.SpreadSheet.UI;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;

namespace Beldevo.Year_2020_Rep.JTableLib.Common
{
    /// <summary>
    /// 映射规则查看控件：只读显示一张表的模版，单击/双击单元格时抛出该单元格的映射项
    /// </summary>
    public class JTable4Rules : JTable
    {
        /// <summary>
        /// 单击选中映射单元格
        /// </summary>
        public event Action<object, ModelJTableMappingItem> OnCellClickSelectedHandler;

        /// <summary>
        /// 双击选中映射单元格
        /// </summary>
        public event Action<object, ModelJTableMappingItem> OnCellDoubleClickSelectedHandler;

        /// <summary>
        /// The read-only setting is in place before any Init, and the two click handlers are
        /// attached once for the control's lifetime.
        /// </summary>
        public JTable4Rules() : base()
        {
            //按映射初始化时没有单位配置，以只读配置显示
            this.Setting = new JTableSettingItem() { ReadOnly = true };
            this.CellClick += new EventHandler<CellClickEventArgs>(JTable4Rules_CellClick);
            this.CellDoubleClick += new EventHandler<CellClickEventArgs>(JTable4Rules_CellDoubleClick);
        }

        /// <summary>
        /// 显示映射；重新选择映射时先释放上一张表的单元格对应关系
        /// </summary>
        /// <param name="mapping"></param>
        public new void Init(ModelJTableMapping mapping)
        {
            // Dispose runs only when a mapping is already shown, so the first Init goes straight
            // to base.Init. Because Init is declared new rather than override, a call through a
            // JTable-typed reference runs base.Init and skips this step.
            if (this.Mapping != null)
            {
                this.Dispose();
            }
            base.Init(mapping);
        }

        private ModelJTableMappingItem FindItem(CellClickEventArgs e)
        {
            if (this.Mapping == null)
            {
                return null;
            }
            // ExcelPosition[0] is compared to the row and [1] to the column; items without a
            // position never match, and Find returns the first match or null.
            return this.Mapping.Items.Find(itor => itor.ExcelPosition != null && itor.ExcelPosition[0] == e.Row && itor.ExcelPosition[1] == e.Column);
        }

        private void JTable4Rules_CellClick(object sender, CellClickEventArgs e)
        {
            ModelJTableMappingItem item = FindItem(e);
            // A click on a cell without a mapping item, or with no subscriber, is ignored.
            if (item != null && OnCellClickSelectedHandler != null)
            {
                OnCellClickSelectedHandler(this, item);
            }
        }

        private void JTable4Rules_CellDoubleClick(object sender, CellClickEventArgs e)
        {
            ModelJTableMappingItem item = FindItem(e);
            if (item != null && OnCellDoubleClickSelectedHandler != null)
            {
                OnCellDoubleClickSelectedHandler(this, item);
            }
        }
    }
}
