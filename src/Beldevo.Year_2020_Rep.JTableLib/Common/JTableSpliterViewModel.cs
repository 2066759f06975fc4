/*
 * Backs a split-table view whose menu appears only while more than one item is present, and holds
 * two command slots for the view to bind. The constructor passes the outer panel to the base class
 * and subscribes to the inherited Items collection. Every later change to that collection
 * recomputes MenuVisible, which raises its own change notification.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
using Beldevo.Year_2020_Rep.Unity;
using GemBox.Spreadsheet;

namespace Beldevo.Year_2020_Rep.JTableLib.Common
{
    public class JTableSpliterViewModel : JTableViewModelBase
    {
        RelayCommand<JTableSettingItem> _DeleteGJCFCommand;
        Visibility _MenuVisible;
        RelayCommand<string> _CommandStringArg;

        public JTableSpliterViewModel(Panel jTableOuter)
            : base(jTableOuter)
        {
            // Visibility is only recomputed when the collection changes, so until then MenuVisible
            // keeps its default, Visibility.Visible.
            Items.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Items_CollectionChanged);
        }

        void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (Items != null)
            {
                // With 0 or 1 items the menu collapses; with 2 or more it shows.
                MenuVisible = Items.Count <= 1 ? Visibility.Collapsed : Visibility.Visible;
            }
            else
            {
                MenuVisible = Visibility.Collapsed;
            }

        }
        public RelayCommand<JTableSettingItem> DeleteGJCFCommand
        {
            get { return _DeleteGJCFCommand; }
            // Unlike MenuVisible, this setter raises no notification, so a command assigned after
            // the view has bound is not picked up by the binding.
            set
            {
                _DeleteGJCFCommand = value;
            }
        }
        public Visibility MenuVisible
        {
            get { return _MenuVisible; }
            set
            {
                _MenuVisible = value;
                Notify("MenuVisible");
            }
        }
        public RelayCommand<string> CommandStringArg
        {
            get { return _CommandStringArg; }
            set
            {
                _CommandStringArg = value;
            }
        }
    }
}
