using System.Windows;

namespace Master_LORVAREL
{
    public partial class DialogPopup : Window
    {
        /// <summary>
        /// Leaves title, message and both button labels empty.
        /// </summary>
        public DialogPopup()
        {
            InitializeComponent();
        }

        public DialogPopup(string title, string message, string buttonOkDescription = "Замена", string buttonCancelDescription = "Отмена")
        {
            InitializeComponent();

            textBlock_title.Text = title;
            textBlock_message.Text = message;
            button_ok.Content = buttonOkDescription;
            button_cancel.Content = buttonCancelDescription;
        }

        /// <summary>
        /// Кнопка "X"
        /// </summary>
        private void button_closeDialog_Click(object sender, RoutedEventArgs e)
        {
            // The corner X reports false, like Отмена: closing the dialog is not confirming it.
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Кнопка "Отмена"
        /// </summary>
        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult throws unless the window was opened with ShowDialog, and the
            // assignment itself already closes it.
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Кнопка "OK"
        /// </summary>
        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
