/*
 * Keeps a panel of sub-table controls and the list of their settings in step, and shows one
 * control at a time. AddChild puts a control into the panel hidden and appends its Setting to
 * Items, and RemoveChild takes both out again and reselects when needed. Setting
 * SelectedSettingItem walks the panel, shows the control whose Setting is that item, hides the
 * rest, and raises the notifications and the change event. A child that is itself a container has
 * its own view model as DataContext. ChildViewModel uses that to go down one level for the current
 * JTable, and GetAllTables uses it to go down recursively.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;

namespace Beldevo.Year_2020_Rep.JTableLib.Common
{
    /// <summary>
    /// 压表容器的视图模型基类：子压表(JTable/JTableSpliter)放在jTableOuter中，
    /// Items为各子压表的配置，顺序与JTables()一致；选中某配置时只显示其压表。
    /// </summary>
    public class JTableViewModelBase : INotifyPropertyChanged
    {
        private Panel _jTableOuter;
        private ObservableCollection<JTableSettingItem> _Items;
        private JTableSettingItem _SelectedSettingItem;
        private IJTableBase _SelectedJTableBase;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 当前显示的子压表变更时触发
        /// </summary>
        public event EventHandler<JTableSettingItemArgs> OnJTableSettingItemChangedHandler;

        public JTableViewModelBase(Panel jTableOuter)
        {
            _jTableOuter = jTableOuter;
            _Items = new ObservableCollection<JTableSettingItem>();
        }

        #region 属性

        /// <summary>
        /// 放置子压表的面板
        /// </summary>
        public Panel jTableOuter
        {
            get { return _jTableOuter; }
            set { _jTableOuter = value; }
        }

        /// <summary>
        /// 子压表的配置
        /// </summary>
        public ObservableCollection<JTableSettingItem> Items
        {
            get { return _Items; }
        }

        /// <summary>
        /// 当前显示的子压表
        /// </summary>
        public IJTableBase SelectedJTableBase
        {
            get { return _SelectedJTableBase; }
        }

        /// <summary>
        /// 当前选中的配置：显示其压表，隐藏其余压表
        /// </summary>
        public JTableSettingItem SelectedSettingItem
        {
            get { return _SelectedSettingItem; }
            set
            {
                _SelectedSettingItem = value;
                IJTableBase selected = null;
                foreach (UIElement child in JTables())
                {
                    IJTableBase jt = child as IJTableBase;
                    // The control is matched by comparing its Setting with == against the value; a
                    // null value hides every child and leaves no control selected.
                    if (value != null && jt != null && jt.Setting == value)
                    {
                        child.Visibility = Visibility.Visible;
                        selected = jt;
                    }
                    else
                    {
                        // Hidden keeps each control's layout space, unlike Collapsed.
                        child.Visibility = Visibility.Hidden;
                    }
                }
                _SelectedJTableBase = selected;
                Notify("SelectedSettingItem");
                Notify("SelectedJTableBase");
                if (OnJTableSettingItemChangedHandler != null)
                {
                    // When the selected control is a container, the JTable reported is that
                    // container's current child; it stays null if neither applies.
                    JTable jTable = selected as JTable;
                    JTableViewModelBase childViewModel = ChildViewModel(selected as UIElement);
                    if (jTable == null && childViewModel != null)
                    {
                        jTable = childViewModel.SelectedJTableBase as JTable;
                    }
                    OnJTableSettingItemChangedHandler(this, new JTableSettingItemArgs() { jTable = jTable, jTablebase = selected, SettingItem = value });
                }
            }
        }

        #endregion

        #region 子压表

        /// <summary>
        /// This returns the panel's live collection, so changes made through it affect the panel
        /// directly.
        /// </summary>
        public UIElementCollection JTables()
        {
            return jTableOuter.Children;
        }

        /// <summary>
        /// 添加子压表(未选中前隐藏)，并登记其配置
        /// </summary>
        public void AddChild(UIElement child)
        {
            // The child must implement IJTableBase. Items keeps the same order as the panel only
            // while children are added and removed through AddChild and RemoveChild.
            child.Visibility = Visibility.Hidden;
            jTableOuter.Children.Add(child);
            Items.Add(((IJTableBase)child).Setting);
        }

        /// <summary>
        /// 移除符合条件的子压表及其配置；移除了当前压表时改选第一张
        /// </summary>
        public void RemoveChild(Predicate<IJTableBase> match)
        {
            // The matches are collected first so the panel isn't changed while it is being
            // enumerated.
            List<UIElement> removed = JTableFindAll(match);
            bool selectedRemoved = false;
            foreach (UIElement child in removed)
            {
                IJTableBase jt = (IJTableBase)child;
                // The |= remembers whether any of the removed controls was the current one.
                selectedRemoved |= jt == SelectedJTableBase;
                jTableOuter.Children.Remove(child);
                Items.Remove(jt.Setting);
            }
            if (selectedRemoved)
            {
                // The first remaining setting is selected, or null when none are left, which also
                // resets SelectedJTableBase.
                SelectedSettingItem = Items.Count > 0 ? Items[0] : null;
            }
        }

        /// <summary>
        /// 符合条件的子压表(不含JTableSpliter内的压表)
        /// </summary>
        public List<UIElement> JTableFindAll(Predicate<IJTableBase> match)
        {
            List<UIElement> result = new List<UIElement>();
            foreach (UIElement child in JTables())
            {
                IJTableBase jt = child as IJTableBase;
                // Only direct children are checked, and elements that don't implement IJTableBase
                // are skipped.
                if (jt != null && match(jt))
                {
                    result.Add(child);
                }
            }
            return result;
        }

        /// <summary>
        /// 所有JTable，JTableSpliter内的压表展开列出
        /// </summary>
        public List<JTable> GetAllTables()
        {
            List<JTable> tables = new List<JTable>();
            foreach (UIElement child in JTables())
            {
                // A JTable is taken as it is; any other element is searched through its own view
                // model, so nesting can go to any depth.
                if (child is JTable)
                {
                    tables.Add((JTable)child);
                }
                else
                {
                    JTableViewModelBase childViewModel = ChildViewModel(child);
                    if (childViewModel != null)
                    {
                        tables.AddRange(childViewModel.GetAllTables());
                    }
                }
            }
            return tables;
        }

        /// <summary>
        /// 各子压表的数据
        /// </summary>
        public DataTable[] AchieveData()
        {
            List<DataTable> datas = new List<DataTable>();
            foreach (UIElement child in JTables())
            {
                // Unlike JTableFindAll, every child must implement IJTableBase here; the tables
                // are concatenated in panel order.
                datas.AddRange(((IJTableBase)child).AchieveData());
            }
            return datas.ToArray();
        }

        /// <summary>
        /// 子压表容器(如JTableSpliter)以自己的视图模型为DataContext
        /// </summary>
        private JTableViewModelBase ChildViewModel(UIElement child)
        {
            FrameworkElement element = child as FrameworkElement;
            JTableViewModelBase childViewModel = element == null ? null : element.DataContext as JTableViewModelBase;
            // A plain child inherits the panel's DataContext, which is this view model; returning
            // null in that case stops GetAllTables from recursing into itself.
            return childViewModel == this ? null : childViewModel;
        }

        #endregion

        protected void Notify(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
