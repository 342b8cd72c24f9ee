/*
 * Hosts a two-page self-test wizard in a Frame, with the network page first and the printer page
 * second, each given the window so it can call SetButtonState. Back and Next change the current
 * index and call ShowPage, which swaps the frame content and refreshes the buttons. Next on the
 * last page shows a completion message and closes the window. After each navigation, the frame's
 * back entries are removed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Моя_ячейка.PageMasterSelftest;

namespace Моя_ячейка
{
    public partial class WindowMasterSelftest : Window
    {
        private int _currentPageIndex = 0;
        private readonly Page[] _pages;

        public WindowMasterSelftest()
        {
            InitializeComponent();

            _pages = new Page[]
            {
                new PageNetwork(this), new PagePrinter(this),
            };

            _currentPageIndex = 0;
            ShowPage(_currentPageIndex);
        }

        private void ShowPage(int pageIndex)
        {
            // Out-of-range indexes are ignored, so the frame keeps its current page.
            if (pageIndex >= 0 && pageIndex < _pages.Length)
            {
                ContentFrame.Content = _pages[pageIndex];
                UpdateButtonStates();
            }
        }

        private void UpdateButtonStates()
        {
            BackButton.IsEnabled = _currentPageIndex > 0;
            // On the last page Next shows the finish label; with two pages, that happens at index
            // 1.
            NextButton.Content = _currentPageIndex == _pages.Length - 1 ? "Завершить" : "Далее";
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (_currentPageIndex > 0)
            {
                _currentPageIndex--;
                ShowPage(_currentPageIndex);
            }
        }

        public void SetButtonState(bool back = true, bool next = true)
        {
            // Dispatcher.Invoke runs the update on the window's thread, so pages can call this
            // from another thread. The values it sets last only until the next UpdateButtonStates
            // call.
            Dispatcher.Invoke(new Action(() =>
            {
                BackButton.IsEnabled = back;
                NextButton.IsEnabled = next;
            }));
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            if (_currentPageIndex < _pages.Length - 1)
            {
                _currentPageIndex++;
                ShowPage(_currentPageIndex);
            }
            else
            {
                MessageBox.Show("Проверки завершены.");
                Close();
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void ContentFrame_Navigated(object sender, NavigationEventArgs e)
        {
            if (ContentFrame.CanGoBack || ContentFrame.CanGoForward)
            {
                // RemoveBackEntry returns null once the back stack is empty, which ends the loop.
                JournalEntry entry = ContentFrame.NavigationService.RemoveBackEntry();
                while (entry != null)
                {
                    entry = ContentFrame.NavigationService.RemoveBackEntry();
                }
            }
        }
    }
}
