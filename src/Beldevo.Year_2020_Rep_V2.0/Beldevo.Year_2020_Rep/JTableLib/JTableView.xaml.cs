using System;
using System.Windows.Controls;

namespace Beldevo.Year_2020_Rep.JTableLib
{
    public delegate void InitLastYearData();

    public partial class JTableView : UserControl, IDisposable, System.ComponentModel.INotifyPropertyChanged
    {
    }
}
