using System.Windows;

namespace Моя_ячейка
{
    public partial class App : Application
    {
    }
}
