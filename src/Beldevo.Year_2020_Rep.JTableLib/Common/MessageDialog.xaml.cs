/*
 * A WPF user control that shows a caption, a message and confirm and cancel actions. The two click
 * handlers only raise OnOkHandler or OnCancelHandler, so the host decides what each button does,
 * including closing the dialog.
 */
using System;







using System.Windows;

using System.Windows.Controls;









namespace Beldevo.Year_2020_Rep.JTableLib.Common

{
    /// <summary>

    /// MessageDialog.xaml 的交互逻辑

    /// </summary>

    public partial class MessageDialog : UserControl

    {

        public event EventHandler OnOkHandler;

        public event EventHandler OnCancelHandler;



        /// <summary>
        /// Caption and Message are dependency properties so that the XAML can bind to them. Caption
        /// defaults to the text 警告 and Message to an empty string.
        /// </summary>
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register("Caption", typeof(string), typeof(MessageDialog), new UIPropertyMetadata("警告"));

        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(MessageDialog), new UIPropertyMetadata(""));



        public MessageDialog()

        {

            InitializeComponent();

        }



        public string Caption

        {

            get { return (string)GetValue(CaptionProperty); }

            set { SetValue(CaptionProperty, value); }

        }



        public string Message

        {

            get { return (string)GetValue(MessageProperty); }

            set { SetValue(MessageProperty, value); }

        }





        private void submit_Click(object sender, RoutedEventArgs e)

        {

            // The null check skips raising the event when nothing is subscribed, so the click then
            // has no effect.
            if (OnOkHandler != null)

            {

                OnOkHandler(this, new EventArgs());

            }

        }





        private void cancel_Click(object sender, RoutedEventArgs e)

        {

            if (OnCancelHandler != null)

            {

                OnCancelHandler(this, new EventArgs());

            }

        }

    }



}
