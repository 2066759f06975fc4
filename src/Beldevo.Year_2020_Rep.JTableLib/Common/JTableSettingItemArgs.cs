/*
 * Event argument that bundles a JTable, an IJTableBase and a JTableSettingItem as plain settable
 * properties with no checks.
 */
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
using System;

namespace Beldevo.Year_2020_Rep.JTableLib.Common
{
    public class JTableSettingItemArgs : EventArgs
    {
        private JTable _jTable;
        public JTable jTable
        {
            get { return _jTable; }
            set { _jTable = value; }
        }

        private IJTableBase _jTablebase;
        public IJTableBase jTablebase
        {
            get { return _jTablebase; }
            set { _jTablebase = value; }
        }

        private JTableSettingItem _SettingItem;
        public JTableSettingItem SettingItem
        {
            get { return _SettingItem; }
            set { _SettingItem = value; }
        }

    }
}
