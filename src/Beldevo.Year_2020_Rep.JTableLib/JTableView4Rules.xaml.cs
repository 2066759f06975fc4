/*
 * A window that lists the table mappings read from the configured XML folder and renders the
 * selected mapping in its jTable4Rules control. It binds to itself and loads the mappings when it
 * is loaded. Each assignment to Mapping raises a change notification and reinitializes the table
 * with that mapping. Single clicks and double clicks on a cell each open a message box showing
 * that item's OrgPos and DataColumnName.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
using Beldevo.Year_2020_Rep.JTableLibUnity;
using Beldevo.Year_2020_Rep.JTableLib.Common;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Beldevo.Year_2020_Rep.Unity;

namespace Beldevo.Year_2020_Rep.JTableLib
{
    /// <summary>
    /// JTableView4Rules.xaml 的交互逻辑
    /// </summary>
    public partial class JTableView4Rules : Window, INotifyPropertyChanged
    {
        ObservableCollection<ModelJTableMapping> _Mappings;
        ModelJTableMapping _Mapping;
        public event PropertyChangedEventHandler PropertyChanged;

        public JTableView4Rules()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(JTableView4Rules_Loaded);
            // Setting the window as its own DataContext lets XAML bindings reach Mappings and
            // Mapping directly.
            this.DataContext = this;
        }
        public ObservableCollection<ModelJTableMapping> Mappings
        {
            get { return _Mappings; }
            set{
                _Mappings=value;
                Notify("Mappings");
            }
        }

        public ModelJTableMapping Mapping
        {
            get { return _Mapping; }
            set {
                _Mapping = value;
                Notify("Mapping");
                // Show runs after Notify on every set, even when the same mapping is assigned
                // again, so the table is rebuilt each time.
                Show();
            }
        }

        void JTableView4Rules_Loaded(object sender, RoutedEventArgs e)
        {
            // The year is set before JTableXMLFolder is called, so the folder request sees a
            // context already set to 2020.
            JTableContext.Instance.Year = 2020;
            Mappings = ReporterConfigratrue.ReadAllMapping(JTableContext.Instance.JTableXMLFolder()).ToObservableCollection();

            // The click handlers are attached here, once the window has loaded, rather than in the
            // constructor.
            jTable4Rules.OnCellDoubleClickSelectedHandler += new Action<object, ModelJTableMappingItem>(jTable4Rules_OnCellDoubleClickSelectedHandler);
            jTable4Rules.OnCellClickSelectedHandler += new Action<object, ModelJTableMappingItem>(jTable4Rules_OnCellClickSelectedHandler);
        }

        void jTable4Rules_OnCellClickSelectedHandler(object arg1, ModelJTableMappingItem arg2)
        {
            MessageBox.Show(string.Format("单击选中[{0}]-数据字段名:{1}", arg2.OrgPos, arg2.DataColumnName));
        }

        void jTable4Rules_OnCellDoubleClickSelectedHandler(object arg1, ModelJTableMappingItem arg2)
        {
            MessageBox.Show(string.Format("双击选中[{0}]-数据字段名:{1}", arg2.OrgPos, arg2.DataColumnName));
        }

        public void Show()
        {
            // Init receives whatever Mapping currently holds. This is the only point where the
            // table control is rebuilt.
            jTable4Rules.Init(Mapping);
        }

        #region IPropertyNotifyHandle
        /// <summary>
        /// PropertyChanged is raised with the given property name. If no handler is attached,
        /// nothing happens.
        /// </summary>
        protected void Notify(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}
