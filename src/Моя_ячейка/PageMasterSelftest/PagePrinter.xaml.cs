using System.Windows;
using System.Windows.Controls;
using Master_LORVAREL.Tools;

namespace Моя_ячейка.PageMasterSelftest
{
    public partial class PagePrinter : Page
    {
        private readonly WindowMasterSelftest _window;

        public PagePrinter(WindowMasterSelftest window)
        {
            InitializeComponent();
            _window = window;
        }

        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            _window.SetButtonState(false, false);
            var printers = await Task.Run(() => ToolsDevice.EnumerateAllDevicesAndReturnList()
                .Where(id => id.Contains("PRINT", StringComparison.OrdinalIgnoreCase)).ToList());
            textBlock_result.Text = printers.Count > 0 ? string.Join("\n", printers) : "Принтер не найден.";
            _window.SetButtonState(true, true);
        }
    }
}
