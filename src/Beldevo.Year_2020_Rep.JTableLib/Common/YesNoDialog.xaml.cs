/*
 * Shows a modal window with a bound Message, a caller-supplied title and button captions, and a
 * standalone/network radio pair that starts on standalone. The yes and no handlers set
 * DialogResult, which closes the window and makes ShowDialog return true or false. IsSigle reports
 * the radio choice, and RadioButton_Checked passes that choice to RadioButtonCheckedHanlder when a
 * listener is attached.
 */
using System;
using System.Windows;

namespace Beldevo.Year_2020_Rep.JTableLib.Common
{
    /// <summary>
    /// 确认对话框：提示信息、单机版/网络版选择、是/否按钮
    /// </summary>
    public partial class YesNoDialog : Window
    {
        /// <summary>
        /// 单机版/网络版选择改变，参数为是否单机版
        /// </summary>
        public event Action<bool> RadioButtonCheckedHanlder;

        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(YesNoDialog), new UIPropertyMetadata(""));

        public YesNoDialog(string message, string title, string yesText, string noText)
        {
            InitializeComponent();
            Message = message;
            Title = title;
            yes.Content = yesText;
            no.Content = noText;
            // This runs after InitializeComponent, so the named controls already exist. No outside
            // subscriber can be attached during construction, so this first check never reaches
            // RadioButtonCheckedHanlder.
            standalone.IsChecked = true;
        }

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        /// <summary>
        /// 是否单机版
        /// </summary>
        public bool IsSigle
        {
            // IsChecked is a nullable bool, so only an explicit true counts as standalone; null
            // counts as network.
            get { return standalone.IsChecked == true; }
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (RadioButtonCheckedHanlder != null)
            {
                RadioButtonCheckedHanlder(IsSigle);
            }
        }

        private void yes_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void no_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
