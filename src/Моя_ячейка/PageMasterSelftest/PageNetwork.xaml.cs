using System.Windows;
using System.Windows.Controls;
using Master_LORVAREL.Tools;
using Моя_ячейка.Tools;

namespace Моя_ячейка.PageMasterSelftest
{
    public partial class PageNetwork : Page
    {
        private readonly WindowMasterSelftest _window;

        public PageNetwork(WindowMasterSelftest window)
        {
            InitializeComponent();
            _window = window;
        }

        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            _window.SetButtonState(false, false);
            textBlock_result.Text = await Task.Run(async () =>
            {
                var internet = NetworkTools.testInternet() ? "Интернет доступен." : "Интернет недоступен.";
                var (result, timeDifferenceSeconds) = await ToolsNetwork.CheckTimeAsync();
                var time = !result ? "Не удалось получить сетевое время."
                    : timeDifferenceSeconds > ToolsNetwork.TimeDifferenceThresholdSeconds ? $"Часы компьютера расходятся с сетевым временем на {timeDifferenceSeconds} с."
                    : "Часы компьютера идут верно.";
                return internet + "\n" + time;
            });
            _window.SetButtonState(true, true);
        }
    }
}
