/*
 * Shows the history table one page of 20 rows at a time, reading rows, the page total and the
 * record count from a shared MainViewModel. Typing a page number and running the scroll command
 * both go through the CurrentPage setter. That setter checks the number and calls setRecordData,
 * which copies that page's slice of TabelDataContent into TabelData on the UI thread. Changes to
 * TotalPage and TabelData on the MainViewModel are raised again here so bindings on this view
 * model update, and Dispose drops that subscription.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using LANLETIA.Commands;
using LANLETIA.Models;

namespace LANLETIA.ViewModels
{
    public class HistoryViewModel: ViewModelBase, IDisposable
    {
        /// <summary>
        /// All table data and counts are read from this object; this class keeps only the page
        /// text.
        /// </summary>
        private readonly MainViewModel _mainViewModel;

        public ObservableCollection<HistoryModel> TabelData
        {
            get => _mainViewModel.TabelData;
        }

        public LocalizationViewModel Localization => LocalizationViewModel.Instance;

        public string TotalPage
        {
            get => _mainViewModel.TotalPage;
        }

        private string _currentPage = "1";
        public string CurrentPage
        {
            get => _currentPage;
            set
            {
                if (_currentPage != value)
                {
                    // Keeps only digit characters, so "2a" becomes "2"; a null value gives an
                    // empty string.
                    var str = new string(value?.Where(char.IsDigit).ToArray());
                    // When characters were stripped, the cleaned text is stored and shown, but no
                    // page is loaded on this call.
                    if (value != str)
                    {
                        _currentPage = str;
                        OnPropertyChanged(nameof(CurrentPage));
                        return;
                    }
                    else
                    {
                        // The page must be in 1..ceil(HistoryLen/20), e.g. HistoryLen 45 allows
                        // pages 1 to 3. An empty box, or a digit string too long for int, loads
                        // no page.
                        if (int.TryParse(str, out int page) && page > 0 && page <= Math.Ceiling(_mainViewModel.HistoryLen / 20f))
                        {
                            _currentPage = str;
                            OnPropertyChanged(nameof(CurrentPage));
                            setRecordData(page);
                        }
                    }
                }
            }
        }

        public ICommand ScrollCommand
        {
            get
            {
                // Each read of the property builds a new command object.
                return new RelayCommand(
                    parameter =>
                    {
                        // Parameter "0" moves back one page and "1" moves forward. Both go through
                        // the CurrentPage setter, so the range check and the page load run there.
                        // An empty page counts as 0, so forward goes to page 1.
                        int.TryParse(CurrentPage, out int currentPage);
                        if (parameter as string == "0")
                        {
                            int newCurrentPage = currentPage - 1;
                            // Stops at page 1, so no page below it is requested.
                            if (newCurrentPage <= 0) return;
                            CurrentPage = newCurrentPage.ToString();
                        }
                        else if(parameter as string == "1")
                        {
                            int newCurrentPage = currentPage + 1;
                            // With HistoryLen 45 the last page is 3, so from page 3 a forward step
                            // does nothing.
                            if (newCurrentPage > Math.Ceiling(_mainViewModel.HistoryLen / 20f)) return;
                            CurrentPage = newCurrentPage.ToString();
                        }
                    },
                    parameter => _mainViewModel.TabelDataContent.Count > 0);
            }
        }

        public HistoryViewModel(MainViewModel mainViewModel)
        {
            _mainViewModel = mainViewModel;
            _mainViewModel.PropertyChanged += OnMainViewModelPropertyChanged;
        }

        /// <summary>
        /// 监听_mainViewModel中的属性变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMainViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(_mainViewModel.TotalPage))
            {
                OnPropertyChanged(nameof(TotalPage));
            }
            if (e.PropertyName == nameof(_mainViewModel.TabelData))
            {
                OnPropertyChanged(nameof(TabelData));
            }
        }

        /// <summary>
        /// 更新表格显示数据
        /// </summary>
        /// <param name="pageNo"></param>
        private void setRecordData(int pageNo)
        {
            var len = 20;
            // Only the last page can be shorter: with 45 rows, page 3 gives 60 > 45, so len = 45 -
            // 40 = 5 and rows 40 to 44 are copied.
            if (pageNo * 20 > _mainViewModel.TabelDataContent.Count)
            {
                len = _mainViewModel.TabelDataContent.Count - (pageNo - 1) * 20;
            }

            // The bound collection is changed through the application dispatcher, so the table
            // updates on the UI thread; with no current application nothing is copied.
            System.Windows.Application.Current?.Dispatcher.Invoke(() =>
            {
                // Clearing first makes the table hold exactly one page.
                _mainViewModel.TabelData.Clear();
                var index = (pageNo - 1) * 20;
                for (int i = 0; i < len; i++)
                {
                    _mainViewModel.TabelData.Add(_mainViewModel.TabelDataContent[index + i]);
                }
            });
        }

        public void Dispose()
        {
            // Unsubscribing means the MainViewModel's event no longer holds a reference to this
            // object.
            _mainViewModel.PropertyChanged -= OnMainViewModelPropertyChanged;
            GC.SuppressFinalize(this);
        }
    }
}
