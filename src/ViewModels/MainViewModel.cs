/*
 * A WPF main view model that polls a measuring instrument over a serial port, shows its live
 * readings on a chart and reads the records the instrument has stored. A System.Threading.Timer
 * runs T_SendData, which sends whatever request bytes are in _dataToSend, reports missing replies,
 * and reconnects when the port is closed or gone. The serial service's DataReceived event reaches
 * OnDataReceived, which decodes each reply by the first byte of _dataToSend, so that field is the
 * shared state that pairs each request with its reply. The 0x05 request must succeed and set
 * IsHandShake before the start, stop and history commands can run. The real-time and history page
 * view models, two value converters, a routed command and the port-settings dialog model complete
 * the file.
 */
using Microsoft.Win32;
using ScottPlot;
using ScottPlot.Plottables;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using LANLETIA.Commands;
using LANLETIA.Models;
using LANLETIA.Service;
using LANLETIA.UserControls;
using Power_Quality_Analyser;

namespace LANLETIA.ViewModels
{
    #region MainViewModel

    /// <summary>
    /// Owns the polling timer and the serial event subscriptions; Dispose stops the timer and
    /// detaches both handlers.
    /// </summary>
    public class MainViewModel : ViewModelBase, IDisposable
    {
        public readonly ISerialPortService _serialPortService;
        #region 成员变量
        // 页面切换
        private object _currentPageViewModel;
        private RealTimeViewModel _realTimeVm;
        private HistoryViewModel _historyVm;

        /// <summary>
        /// Created in the constructor and changed with Change(dueTime, period); Change(-1, -1)
        /// stops it, and Change(0, 500) runs a tick at once and then every 500 ms.
        /// </summary>
        private Timer _timer = null;
        /// <summary>
        /// The current request; empty means nothing is sent on a tick and incoming replies are
        /// dropped. Both the timer thread and the UI thread replace it.
        /// </summary>
        private byte[] _dataToSend;
        private bool _isCommunicate = false;
        /// <summary>
        /// Set only after a valid reply to 0x05 and cleared when a tick finds the port disconnected
        /// or missing.
        /// </summary>
        private bool _isHandShake = false;
        private string _currentLanguage = "";
        #endregion

        #region 本地化资源
        public LocalizationViewModel Localization => LocalizationViewModel.Instance;
        #endregion

        #region 属性
        public ObservableCollection<HistoryModel> TabelData { get; set; }
        private string _statusMessage = "";
        public string StatusMessage
        {
            get => _statusMessage;
            set => SetProperty(ref _statusMessage, value);
        }

        private string _communicateMessage = "";
        public bool IsCommunicate
        {
            get => _isCommunicate;
            set => SetProperty(ref _isCommunicate, value);
        }
        public string CommunicateMessage
        {
            get => _communicateMessage;
            set => SetProperty(ref _communicateMessage, value);
        }

        private string _connectMessage = "";
        public string ConnectMessage
        {
            get => _connectMessage;
            set => SetProperty(ref _connectMessage, value);
        }

        private string _realTimeData = "LIVE";
        public string RealTimeData
        {
            get => _realTimeData;
            set => SetProperty(ref _realTimeData, value);
        }

        public bool IsHandShake
        {
            get => _isHandShake;
            // The command getters build a new RelayCommand on each read, so raising
            // PropertyChanged for their names makes bindings fetch fresh commands and re-evaluate
            // their CanExecute.
            set
            {
                SetProperty(ref _isHandShake, value);
                OnPropertyChanged(nameof(StartCommand));
                OnPropertyChanged(nameof(StopCommand));
                OnPropertyChanged(nameof(StopAndClearCommand));
                OnPropertyChanged(nameof(GetHistory));
            }
        }

        public object CurrentPageViewModel
        {
            get => _currentPageViewModel;
            set => SetProperty(ref _currentPageViewModel, value);
        }

        private double _max;
        public double Max
        {
            get => _max;
            set => SetProperty(ref _max, value);
        }

        private double _min;
        public double Min
        {
            get => _min;
            set => SetProperty(ref _min, value);
        }


        private double _average;
        public double Average
        {
            get => _average;
            set => SetProperty(ref _average, value);
        }

        private bool _isStart = false;
        public bool IsStart
        {
            get => _isStart;
            set
            {
                SetProperty(ref _isStart, value);
                OnPropertyChanged(nameof(StartCommand));
                OnPropertyChanged(nameof(StopCommand));
                OnPropertyChanged(nameof(StopAndClearCommand));
            }
        }

        private bool _isReal = true;
        private bool _isHistory = false;
        public bool IsReal
        {

            get => _isReal;
            set => SetProperty(ref _isReal, value);
        }
        public bool IsHistory
        {
            get => _isHistory;
            set => SetProperty(ref _isHistory, value);
        }
        #endregion

        #region 命令
        public ICommand ChangeLangCommand { get; }
        public ICommand MenuClickCommand { get; }
        public ICommand ToRealTimeCommand { get; }
        public ICommand ToHistoryCommand { get; }
        public ICommand GetHistory
        {
            // Sends 0x0F directly instead of waiting for a tick: the timer is stopped first so no
            // tick runs mid-send, then restarted with a 500 ms delay so the first tick only checks
            // whether the reply has arrived.
            get => new RelayCommand(() =>
            {
                if (_serialPortService.IsConnected && IsHandShake)
                {
                    _timer.Change(-1, -1);
                    _isReceive = false;
                    _dataToSend = new byte[] { 0x0F };
                    _serialPortService.SendData(_dataToSend);
                    _timer.Change(500, 500);
                }
            }, () => IsHandShake && IsHistory);
        }


        public ICommand ScrollCommand { get; }

        /// <summary>
        /// Resets the same history state that a successful handshake resets, so the table and page
        /// count return to empty.
        /// </summary>
        public ICommand ClearHistory
        {
            get => new RelayCommand(() =>
            {
                HistoryLen = 0;
                historyBytes.Clear();
                TabelDataContent.Clear();
                TabelData.Clear();

                TotalPage = string.Format(Localization["total_page"], 0);
            });
        }

        public ICommand SaveHistoryCommand { get; }
        /// <summary>
        /// Replacing _dataToSend with 0x23 and firing the timer at once makes each tick send one
        /// real-time request every 500 ms.
        /// </summary>
        public ICommand StartCommand
        {
            get => new RelayCommand(() =>
            {
                _dataToSend = [0x23];
                _timer.Change(0, 500);
                IsStart = true;
            }, () => IsHandShake && !IsStart && IsReal);
        }

        public ICommand StopCommand
        {
            get => new RelayCommand(() =>
            {
                // With an empty request the tick returns before sending, and OnDataReceived drops
                // any late reply.
                _dataToSend = [];
                IsStart = false;
            }, () => IsHandShake && IsStart && IsReal);
        }

        /// <summary>
        /// Also zeroes all 200 chart samples and rewinds the write index start, so the next reading
        /// goes to slot 0.
        /// </summary>
        public ICommand StopAndClearCommand
        {
            get => new RelayCommand(() =>
            {
                _dataToSend = [];
                for (int i = 0; i < SharedData.Count; i++)
                {
                    SharedData[i] = 0d;
                }
                start = 0;
                IsStart = false;
            }, () => IsHandShake && IsStart && IsReal);
        }

        private double _alarmValue = double.NaN;
        public double AlarmValue
        {
            get => _alarmValue;
            set => SetProperty(ref _alarmValue, value);
        }

        /// <summary>
        /// Multiplier applied to AlarmValue before comparing with the reading: 1 for "mA", 1000 for
        /// "A". It stays NaN until a unit is chosen.
        /// </summary>
        private double alarmUnitMT = double.NaN;
        private bool _isAlarm = false;
        public bool IsAlarm
        {
            get => _isAlarm;
            set => SetProperty(ref _isAlarm, value);
        }
        public ICommand SelectAUnitCommand
        {
            get => new RelayCommand((type) =>
            {
                if ((type as string) == "mA")
                {
                    alarmUnitMT = 1;
                }
                if ((type as string) == "A")
                {
                    alarmUnitMT = 1000;
                }
            });
        }

        public RelayCommand PrintCommand { get; }
        public RelayCommand PrintSettingsCommand { get; }
        public RelayCommand SaveBmpCommand { get; }
        #endregion

        /// <summary>
        /// Dispose runs before Shutdown so the timer and serial handlers are released while the
        /// application still exists.
        /// </summary>
        public ICommand AppCloseCommand => new RelayCommand(() =>
        {
            Dispose();
            Application.Current.Shutdown(0);
        });

        public string CurrentLanguage
        {
            get => _currentLanguage;
            // The setter applies the language only when the value changes, so choosing the current
            // language again does not disconnect the port.
            set
            {
                if (_currentLanguage != value)
                {
                    _currentLanguage = value;
                    OnPropertyChanged(nameof(CurrentLanguage));
                    ApplyLanguage(value); // 语言切换处理
                }
            }
        }

        private string _totalPage = string.Empty;
        public string TotalPage
        {
            get => _totalPage;
            set => SetProperty(ref _totalPage, value);
        }

        // 构造函数
        public MainViewModel(ISerialPortService serialService)
        {
            // The total-page text is a format string from the language resources, filled here with
            // 0 pages.
            TotalPage = string.Format(Localization["total_page"], 0);
            StatusMessage = Localization["no_com"];
            CommunicateMessage = Localization["invalid_serial_port"];
            ConnectMessage = Localization["meter_connection_failed"];
            _serialPortService = serialService;
            _currentLanguage = Localization.GetLanguage();
            // 初始化命令
            ChangeLangCommand = new RelayCommand<string>((string param) =>
            {
                if (!string.IsNullOrEmpty(param))
                    CurrentLanguage = param; // 触发属性更新
            });

            MenuClickCommand = new RelayCommand(MenuClick);
            ToRealTimeCommand = new RelayCommand(ToRealTime);
            ToHistoryCommand = new RelayCommand(ToHistory);

            // Scrolling is allowed only on the history page and after at least one record has been
            // decoded.
            ScrollCommand = new RelayCommand(ScrollToRow, (parameter) =>
            {
                return IsHistory && this.TabelDataContent.Count > 0;
            });

            SaveHistoryCommand = new RelayCommand(SaveDataToFile);
            PrintCommand = new RelayCommand(() =>
            {
                PrintHelper.PrintWithSettings(Application.Current.MainWindow, "");
            }, () => true);
            
            PrintSettingsCommand = new RelayCommand(() =>
            {
                PrintHelper.PrintWithSettings(Application.Current.MainWindow, "");
            }, () => true);


            // 初始化串口处理
            _serialPortService.DataReceived += OnDataReceived;
            // Both handlers are detached again in Dispose.
            _serialPortService.ErrorOccurred += onPortError;

            // 初始化视图
            _realTimeVm = new RealTimeViewModel(this);
            CurrentPageViewModel = _realTimeVm;

            // Saving an image needs the real-time chart, so the command is enabled only while that
            // page is shown.
            SaveBmpCommand = new RelayCommand(SavePlotImage, () => CurrentPageViewModel == _realTimeVm);

            TabelData = new ObservableCollection<HistoryModel>();

            // The first tick runs after 100 ms with a 1000 ms period; with no port open, every
            // tick goes down the reconnect path until openPort shortens the period to 500 ms.
            _timer = new Timer(T_SendData, null, 100, 1000);
        }

        /// <summary>
        /// 串口发送数据
        /// </summary>
        /// <param name="state"></param>
        private void T_SendData(object state)
        {
            // A tick sends only when the service reports a connection and its port name is still
            // in the system's port list; a device unplugged while open fails the list check and
            // triggers a reconnect.
            string portName = _serialPortService.GetPortName();
            if (_serialPortService.IsConnected && !string.IsNullOrEmpty(portName) && SerialPort.GetPortNames().Contains(portName))
            {
                // The UI thread replaces _dataToSend at any time, so this tick works on one copy.
                byte[] dataToSend = _dataToSend;
                // Nothing is pending, so neither timeout reporting nor sending happens, and
                // _isReceive keeps its last value.
                if (dataToSend.Length == 0)
                {
                    return;
                }
                // 0x0F and 0x19 are sent once by their commands; the timer only times out their
                // reply, and while it is still arriving a tick waits for the next part.
                bool sentOnce = dataToSend[0] == 0x0F || dataToSend[0] == 0x19;
                // _isReceive is set by OnDataReceived and cleared after each tick, so a false
                // value here means the previous request got no answer within one timer period.
                if (!_isReceive && dataToSend[0] == 0x05)
                {
                    // An unanswered 0x05 is reported as a failed handshake and, as the following
                    // lines show, sent again, so the handshake is retried every period.
                    StatusMessage = Localization["hand_fail"];
                }
                else if (!_isReceive)
                {
                    StatusMessage = Localization["timeout"];
                    //连接成功且超时
                    if (sentOnce)
                    {
                        _dataToSend = [];
                        _isReceive = false;
                        return;
                    }
                }
                // Repeating requests (0x05, 0x23) are sent again on each tick whether or not the
                // last one was answered.
                if (!sentOnce)
                    _serialPortService.SendData(dataToSend);
                // Cleared after each send so the next tick can tell whether OnDataReceived
                // answered within one period.
                _isReceive = false;
            }
            else
            {
                // Losing the port drops the handshake, which disables the start, stop and history
                // commands.
                if (IsHandShake)
                {
                    IsHandShake = false;
                }
                ConnectPort();
            }

        }

        /// <summary>
        /// 连接串口
        /// </summary>
        private void ConnectPort()
        {
            // Port enumeration happens before the disconnect, and the status texts are reset to
            // their failure values until a connect succeeds.
            string[] ports = SerialPort.GetPortNames();
            _serialPortService.Disconnect();
            IsCommunicate = false;
            StatusMessage = Localization["serial_noOpen"];
            CommunicateMessage = Localization["invalid_serial_port"];
            ConnectMessage = Localization["meter_connection_failed"];
            // A single port is opened without asking, using 9600 baud, 8 data bits, one stop bit
            // and no parity.
            if (ports.Length == 1)
            {
                openPort(ports[0]);
            }
            else if (ports.Length > 1)
            {
                // With several ports, a name the service already holds is reopened; only an empty
                // name makes the user pick one.
                string? selectPortName = _serialPortService.GetPortName();
                if (selectPortName == "")
                {
                    // The timer is stopped so later ticks do not open more dialogs, and
                    // Dispatcher.Invoke blocks this timer thread until the modal dialog closes.
                    _timer.Change(-1, -1);
                    // 切换到UI线程
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        ShowSimpleDialog();
                    });
                }
                else
                {
                    openPort(selectPortName);
                }
            }
            else
            {
                StatusMessage = Localization["no_com"];
            }
        }

        /// <summary>
        /// 打开串口
        /// </summary>
        /// <param name="name"></param>
        private void openPort(string name)
        {
            // A failed connect changes nothing, so the current timer period simply tries again on
            // the next tick.
            if (_serialPortService.Connect(name, 9600, 8, StopBits.One, Parity.None) == true)
            {
                StatusMessage = name + Localization["is_open"];
                CommunicateMessage = Localization["comm_normal"];
                IsCommunicate = true;
                // Queues the 0x05 request and fires the timer at once, so the handshake is the
                // first thing sent on a new connection.
                _dataToSend = [0x05];
                _timer.Change(0, 500);
            }

        }

        /// <summary>
        /// 切换多语言
        /// </summary>
        /// <param name="langCode"></param>
        private void ApplyLanguage(string langCode)
        {
            //多语言切换 释放串口
            _timer.Change(-1, -1);
            // The port is closed before the language changes; the next tick finds it disconnected
            // and runs ConnectPort, which rebuilds the status texts in the new language.
            _serialPortService.Disconnect();
            Localization.ChangeLanguage(langCode);
            // The reconnect cycle opens the port again and shows the new texts.
            _timer.Change(0, 1000);
        }

        /// <summary>
        /// 弹出串口选择对话框
        /// </summary>
        private void ShowSimpleDialog()
        {
            // The dialog model lists the ports present now and preselects the first one.
            var portSettingsVM = new PortSettingsViewModel(this._serialPortService);
            bool? result = ServiceContainer.DialogService?.ShowDialog(portSettingsVM, Localization["app_title"]);

            // Both the dialog service's return value and the view model's own DialogResult must be
            // true; Cancel sets the latter to false.
            if (result == true && portSettingsVM.DialogResult)
            {
                _serialPortService.Disconnect();
                IsCommunicate = false;
                CommunicateMessage = Localization["invalid_serial_port"];
                ConnectMessage = Localization["meter_connection_failed"];
                if (_serialPortService.Connect(portSettingsVM.SelectedPort, portSettingsVM.SelectedBaudRate, portSettingsVM.SelectedDataBits, portSettingsVM.SelectedStopBits, portSettingsVM.SelectedParity) == true)
                {
                    StatusMessage = portSettingsVM.SelectedPort + Localization["is_open"];
                    CommunicateMessage = Localization["comm_normal"];
                    IsCommunicate = true;
                    _dataToSend = [0x05];
                    _timer.Change(0, 500);
                }
                else
                {
                    // A failed connect returns to the 1000 ms reconnect cycle; a successful one
                    // uses 500 ms with the handshake queued.
                    _timer.Change(0, 1000);
                }
            }
        }

        #region 数据接收处理
        /// <summary>
        /// 数据接收处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="data"></param>
        private void OnDataReceived(object sender, byte[] data)
        {
            Console.WriteLine("串口接收数据长度(不包含头和长度)：" + data.Length + "，接收时间：" + String.Format("{0:HH: mm: ss.fff}", DateTime.Now));
            Console.WriteLine("串口接收数据：" + BitConverter.ToString(data));

            // Checked before the UI dispatch so replies that arrive while nothing is requested are
            // dropped without blocking on the UI thread.
            if (_dataToSend.Length == 0)
            {
                return;
            }
            // Decoding runs on the UI thread because it updates bound properties and
            // ObservableCollections.
            Application.Current?.Dispatcher.Invoke(() =>
            {

                // Replies carry no command code, so each one is interpreted according to the
                // command last placed in _dataToSend. Clearing _dataToSend, even after the check
                // above, makes later replies be ignored.
                switch (_dataToSend.FirstOrDefault())
                {
                    //握手
                    case 0x05:

                        // The handshake reply is recognised by its first three bytes; any other
                        // reply leaves _isReceive false, so the next tick reports the failure.
                        if (data[0] == 0xD5 && data[1] == 0x55 && data[2] == 0x55)
                        {
                            _isReceive = true;

                            // A new handshake clears all chart samples and stored history, so data
                            // from an earlier connection is not mixed with new data.
                            _timer.Change(-1, -1);
                            for (int i = 0; i < SharedData.Count; i++)
                            {
                                SharedData[i] = 0d;
                            }
                            start = 0;

                            HistoryLen = 0;
                            historyBytes.Clear();
                            TabelDataContent.Clear();
                            TabelData.Clear();
                            TotalPage = string.Format(Localization["total_page"], 0);

                            IsHandShake = true;
                            StatusMessage = Localization["hand_success"];
                            ConnectMessage = Localization["meter_connection_success"];
                            start = 0;

                            // After the handshake, the history page waits for the user to request
                            // records, and the real-time page starts polling 0x23 at once.
                            if (CurrentPageViewModel == _historyVm)
                            {
                                _dataToSend = [];
                                _timer.Change(0, 500);
                            }
                            else if (CurrentPageViewModel == _realTimeVm)
                            {
                                _dataToSend = [0x23];
                                _timer.Change(0, 500);
                                IsStart = true;
                            }
                        }
                        break;

                    //保存数目
                    case 0x0F:
                        // A reply starting 0x05 0x05 carries the stored record count in byte 2, so
                        // at most 255 records can be announced.
                        if (data[0] == 0x05 && data[1] == 0x05)
                        {
                            _isReceive = true;
                            HistoryLen = data[2];

                            historyBytes.Clear();
                            TabelDataContent.Clear();
                            TabelData.Clear();

                            _historyVm.CurrentPage = "1";
                            // With records present, 0x19 is sent directly; like 0x0F it is never
                            // resent by the timer, which only times out its reply.
                            if (HistoryLen > 0)
                            {
                                _timer.Change(-1, -1);
                                _isReceive = false;
                                _dataToSend = [0x19];
                                _serialPortService.SendData(_dataToSend);
                                _timer.Change(500, 500);
                            }
                            else
                            {
                                _dataToSend = [];
                                StatusMessage = Localization["save_num_0"];
                            }
                            // Twenty rows make a page: 45 records give Math.Ceiling(45 / 20f) = 3
                            // pages.
                            TotalPage = string.Format(Localization["total_page"], Math.Ceiling((float)HistoryLen / 20));

                        }
                        break;

                    //读取历史数据
                    case 0x19:
                        _isReceive = true;
                        StatusMessage = Localization["receive_normal"];
                        // A reply to 0x19 can come in several parts, so bytes are collected until
                        // they cover all records.
                        historyBytes.AddRange(data);
                        // Each record is three bytes, so 45 records are complete at 135 bytes.
                        // Only an exact match triggers decoding.
                        if (historyBytes.Count == HistoryLen * 3)
                        {
                            for (int i = 0; i < HistoryLen; i++)
                            {
                                // The first two bytes combine as a two-digit-per-byte number, so
                                // bytes 12 and 34 give 1234; the third byte is passed on to the
                                // unit formatter.
                                string value = Utils.CurrentToStringWithUnit(historyBytes[i * 3] * 100 + historyBytes[i * 3 + 1], historyBytes[i * 3 + 2]);
                                TabelDataContent.Add(new HistoryModel()
                                {
                                    Num = (TabelDataContent.Count + 1).ToString("000"),
                                    Value = value
                                });
                                // TabelDataContent keeps every record for paging and export, while
                                // TabelData starts with just the first 20, the first page.
                                if (TabelDataContent.Count <= 20)
                                {
                                    TabelData.Add(TabelDataContent[TabelDataContent.Count - 1]);
                                }
                            }
                            // Clearing the request ends this exchange, so the next tick does
                            // nothing and stray replies are dropped.
                            _dataToSend = [];
                        }
                        break;

                    //实时监测数据
                    case 0x23:

                        _isReceive = true;
                        StatusMessage = Localization["receive_normal"];
                        //0~8999,01
                        int adValue = data[0] * 100 + data[1];
                        // The same reading goes into a number for the chart and statistics and a
                        // text with its unit for display; data[0] = 45 and data[1] = 67 give 4567.
                        double realTimeValue = Utils.CurrentWithPrefix(adValue, data[2]);
                        RealTimeData = Utils.CurrentToStringWithUnit(adValue, data[2]);
                        if (!double.IsNaN(realTimeValue))
                        {
                            // start is the write index into SharedData; once it reaches the limit
                            // derived from the chart's selected time span, it wraps to 0 so the
                            // newest sample overwrites the oldest.
                            if (start < _realTimeVm.times[_realTimeVm.MaxX] * 20)
                            {
                                // Indexes past the 200 samples are not written, but start still
                                // advances toward the wrap limit.
                                if (SharedData.Count - 1 >= start)
                                {
                                    SharedData[start] = realTimeValue;
                                }
                                start++;
                            }
                            else
                            {
                                start = 0;
                                SharedData[start] = realTimeValue;
                                start++;
                            }

                            // The statistics cover all 200 slots, including zeros not yet
                            // overwritten since the last reset.
                            Max = SharedData.Max();
                            Min = SharedData.Min();
                            Average = Math.Round(SharedData.Average(), 3);

                            // The threshold is AlarmValue scaled by the unit: AlarmValue 2 with
                            // "A" gives 2000, so a reading of 2100 raises the alarm. If either
                            // value is NaN, the >= comparison is false and IsAlarm is cleared.
                            if (AlarmValue != double.NaN && alarmUnitMT != double.NaN && realTimeValue >= AlarmValue * alarmUnitMT)
                            {
                                IsAlarm = true;
                            }
                            else
                            {
                                IsAlarm = false;
                            }
                        }
                        else
                        {
                            StatusMessage = string.Format(Localization["data_err"], "");
                        }
                        break;
                }
            });
        }
        #endregion

        private void onPortError(ErrorData obj)
        {
            // The service reports errors as a resource key plus format arguments, so the message
            // appears in the current language.
            StatusMessage = string.Format(Localization[obj.Key], obj.Args);
        }

        #region 方法
        private void MenuClick(object parameter)
        {

            String type = parameter as String;

            switch (type)
            {
                case "about":
                    // The "about" box joins three localized lines; "port" opens the same port
                    // dialog as the reconnect path.
                    string tip = Localization["app_title"] + "\r\n" +
                         Localization["app_update_date"] + "2026/08/06" + "\r\n" +
                         Localization["for_help"];
                    MessageBox.Show(tip, Localization["welcome"], MessageBoxButton.OK, MessageBoxImage.Information);
                    break;
                case "port":
                    ShowSimpleDialog();
                    break;
            }
        }

        private void ToHistory()
        {
            IsReal = false;
            IsHistory = true;

            // Leaving the real-time page stops polling by clearing the request; the timer keeps
            // running, so connection checks continue.
            if (_serialPortService.IsConnected && IsHandShake)
            {
                _dataToSend = [];
                IsStart = false;

            }
            // The history page model is created on first use and then reused, keeping its state
            // across page switches.
            if (_historyVm == null)
                _historyVm = new HistoryViewModel(this);
            CurrentPageViewModel = _historyVm;
        }
        private void ToRealTime()
        {
            IsReal = true;
            IsHistory = false;

            // Returning to the real-time page restarts polling immediately, but only after a
            // handshake.
            if (_serialPortService.IsConnected && IsHandShake)
            {
                _dataToSend = [0x23];
                _timer.Change(0, 500);
                IsStart = true;
            }
            if (_realTimeVm == null)
                _realTimeVm = new RealTimeViewModel(this);

            CurrentPageViewModel = _realTimeVm;
        }

        private void ScrollToRow(object type)
        {
            // Forwards the parameter to the history page's own scroll command; nothing happens if
            // that page was never opened.
            _historyVm?.ScrollCommand.Execute(type);
        }

        // 保存到文件
        private void SaveDataToFile()
        {
            // The default name is a timestamp, and filter index 1 selects CSV.
            SaveFileDialog saveFileDialog = new SaveFileDialog()
            {
                FileName = $"history_{DateTime.Now:yyyyMMdd_HHmmss}",
                DefaultExt = ".csv",
                Filter = "CSV (*.csv)|*.csv|(*.txt)|*.txt|(*.*)|*.*",
                FilterIndex = 1
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                var csvContent = BuildCsvContent();
                // Encoding.UTF8 makes File.WriteAllText write a byte-order mark before the text.
                File.WriteAllText(saveFileDialog.FileName, csvContent, Encoding.UTF8);
                MessageBox.Show(Localization["save_url"] + saveFileDialog.FileName, Localization["saved_successfully"], MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Writes a localized header row, then one line per decoded record (all records, not just
        /// the visible page). A value containing a comma is wrapped in quotes so it stays in one
        /// column.
        /// </summary>
        private string BuildCsvContent()
        {
            var csv = new StringBuilder();
            csv.AppendLine(Localization["groups"] + "," + Localization["value"]);
            foreach (var item in TabelDataContent)
            {
                var num = item.Num.ToString();
                var value = item.Value.ToString();
                if (value.Contains(","))
                {
                    value = "\"" + value + "\"";
                }
                csv.AppendLine($"{num},{value}");
            }
            return csv.ToString();
        }

        /// <summary>
        /// All decoded history records in order; TabelData shows a page of them.
        /// </summary>
        public List<HistoryModel> TabelDataContent = new List<HistoryModel>();
        /// <summary>
        /// Raw history bytes collected across 0x19 reply parts until HistoryLen * 3 are present.
        /// </summary>
        private List<byte> historyBytes = new List<byte>();

        /// <summary>
        /// Fixed at 200 samples, all zero at start, and written in place so the collection never
        /// changes size.
        /// </summary>
        public ObservableCollection<double> SharedData { get; } = new ObservableCollection<double>(new double[200]);
        /// <summary>
        /// True once OnDataReceived accepts a reply to the current request; T_SendData clears it
        /// after each tick and reads it on the next to detect a timeout.
        /// </summary>
        private bool _isReceive = true;
        /// <summary>
        /// Record count from the latest 0x0F reply, 0 to 255.
        /// </summary>
        public int HistoryLen;
        /// <summary>
        /// Next SharedData slot for a real-time reading, reset to 0 on handshake and by
        /// StopAndClearCommand.
        /// </summary>
        public int start;

        private void SavePlotImage()
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    double actualWidth = _realTimeVm.PlotControl.ActualWidth;
                    double actualHeight = _realTimeVm.PlotControl.ActualHeight;

                    // A control that has not been laid out has zero size, and the export is
                    // refused.
                    if (actualWidth == 0 || actualHeight == 0)
                    {
                        MessageBox.Show("控件尚未加载完成，请稍后重试。");
                        return;
                    }
                    double dpiScaleX = VisualTreeHelper.GetDpi(_realTimeVm.PlotControl).DpiScaleX;

                    // 转换为物理像素
                    int pixelWidth = (int)(actualWidth * dpiScaleX);
                    // Device-independent size times the horizontal DPI scale gives pixels; both
                    // sides use DpiScaleX. At 1.5 scale, 800 x 400 becomes 1200 x 600.
                    int pixelHeight = (int)(actualHeight * dpiScaleX);

                    SaveFileDialog dlg = new SaveFileDialog();
                    dlg.Title = "保存";
                    dlg.Filter = "PNG图片|*.png|JPEG图片|*.jpg;*.jpeg|BMP图片|*.bmp|SVG矢量图|*.svg|WEBP图片|*.webp";
                    // Filter indexes start at 1, so 3 preselects BMP.
                    dlg.FilterIndex = 3;
                    dlg.FileName = $"{DateTime.Now:yyyyMMdd_HHmmss}";
                    dlg.RestoreDirectory = true;
                    if (dlg.ShowDialog() == true)
                    {
                        // The path is passed unchanged to the ScottPlot plot with the computed
                        // pixel size; errors go to the catch block and are shown in a message box.
                        string filePath = dlg.FileName;
                        // 保存图片
                        _realTimeVm.PlotControl.Plot.Save(filePath, pixelWidth, pixelHeight);

                    }
                });

            }
            catch (Exception ex)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    MessageBox.Show(ex.Message, "错误");
                });
            }
        }

        #endregion

        #region 释放资源
        public void Dispose()
        {
            // The timer is stopped before it is disposed, and the serial handlers are removed
            // before the page models are disposed, so no callback reaches a released model.
            _timer?.Change(-1, -1);
            _timer?.Dispose();
            _timer = null;
            _dataToSend = null;
            Console.WriteLine("Dispose-----------");
            
            _serialPortService.DataReceived -= OnDataReceived;
            _serialPortService.ErrorOccurred -= onPortError;
            
            Console.WriteLine("Dispose-----------1111");
            _realTimeVm?.Dispose();
            _realTimeVm = null;
            _historyVm?.Dispose();
            _historyVm = null;
        }
        #endregion
    }
    #endregion


    #region 转换器
    public class DoubleToDisplayConverter : IValueConverter
    {
        /// <summary>
        /// NaN shows as an empty string, null stays null, and any other value uses ToString.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double doubleValue)
            {
                if (double.IsNaN(doubleValue))
                {
                    return string.Empty; // NaN显示为空
                }
            }
            if (value == null)
                return null;

            return value.ToString();
        }

        /// <summary>
        /// Blank text becomes NaN, so clearing the box resets the value instead of failing
        /// validation.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var stringValue = value as string;
            if (stringValue != null && string.IsNullOrWhiteSpace(stringValue))
            {
                return double.NaN; // 空值转换为NaN
            }

            // double.TryParse uses the current culture; text such as "abc" falls through to NaN.
            if (double.TryParse(value?.ToString(), out double result))
            {
                return result;
            }

            return double.NaN; // 无效输入返回NaN
        }
    }

    public class StringEqualsConverter : IValueConverter
    {
        /// <summary>
        /// Compares string forms, so a bound "mA" with parameter "mA" gives true.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value?.ToString() == parameter?.ToString();

        /// <summary>
        /// A true value writes the parameter back; false returns Binding.DoNothing so the source is
        /// not changed.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            (bool)value ? parameter : Binding.DoNothing;
    }
    #endregion

    #region 自定义命令
    /// <summary>
    /// A routed command with localized display text and the name "Delete", owned by this class.
    /// </summary>
    public static class CustomCommands
    {
        public static readonly RoutedUICommand Delete =
            new RoutedUICommand("删除", "Delete", typeof(CustomCommands));
    }
    #endregion

    /// <summary>
    /// Data for the port-selection dialog: lists the present ports and offers fixed choices for
    /// baud rate, data bits, stop bits and parity. MainViewModel reads the selected values after
    /// the dialog closes.
    /// </summary>
    public class PortSettingsViewModel : ViewModelBase
    {
        // 默认值
        private int _selectedBaudRate = 9600;
        private int _selectedDataBits = 8;
        private StopBits _selectedStopBits = StopBits.One;
        private string _selectedPort;
        /// <summary>
        /// Not set in code, so it starts as the enum's default, Parity.None.
        /// </summary>
        private Parity _selectedParity;

        private ISerialPortService _serialService;
        public LocalizationViewModel Localization => LocalizationViewModel.Instance;

        // 可选项
        public ObservableCollection<string> AvailablePorts { get; } = new ObservableCollection<string>();
        public ObservableCollection<int> AvailableBaudRates { get; } = new ObservableCollection<int> { 9600, 19200, 38400, 115200 };
        public ObservableCollection<int> AvailableDataBits { get; } = new ObservableCollection<int> { 5, 6, 7, 8 };
        public ObservableCollection<StopBits> AvailableStopBits { get; } = new ObservableCollection<StopBits> { StopBits.One, StopBits.Two };
        public ObservableCollection<Parity> AvailableParitys { get; } = new ObservableCollection<Parity> { Parity.None, Parity.Odd, Parity.Even };
        public string SelectedPort
        {
            get => _selectedPort;
            set
            {
                SetProperty(ref _selectedPort, value);
            }
        }

        // 属性：串口参数
        public int SelectedBaudRate
        {
            get => _selectedBaudRate;
            set
            {
                SetProperty(ref _selectedBaudRate, value);
            }
        }

        public int SelectedDataBits
        {
            get => _selectedDataBits;
            set
            {
                SetProperty(ref _selectedDataBits, value);
            }
        }
        public StopBits SelectedStopBits
        {
            get => _selectedStopBits;
            set
            {
                SetProperty(ref _selectedStopBits, value);
            }
        }

        public Parity SelectedParity
        {
            get => _selectedParity;
            set
            {
                SetProperty(ref _selectedParity, value);
            }
        }

        public ICommand ConfirmCommand { get; }
        public ICommand CancelCommand { get; }

        /// <summary>
        /// Set by Confirm or Cancel before the dialog closes; MainViewModel connects only when it
        /// is true.
        /// </summary>
        public bool DialogResult { get; private set; }

        public PortSettingsViewModel(ISerialPortService service)
        {
            _serialService = service;
            AvailablePorts.Clear();
            string[] ports = SerialPort.GetPortNames();
            foreach (string port in ports)
            {
                AvailablePorts.Add(port);
            }
            // The first port is preselected; with no ports, SelectedPort stays null.
            if (ports.Length != 0)
                SelectedPort = AvailablePorts[0];

            ConfirmCommand = new RelayCommand(param =>
            {
                Confirm();
            });
            CancelCommand = new RelayCommand(param =>
            {
                Cancel();
            });
        }
        /// <summary>
        /// Confirm and Cancel differ only in the stored result; both close this dialog through the
        /// shared dialog service.
        /// </summary>
        private void Confirm()
        {
            DialogResult = true;
            ServiceContainer.DialogService.CloseDialog<PortSettingsViewModel>(this);
        }

        private void Cancel()
        {
            DialogResult = false;
            ServiceContainer.DialogService.CloseDialog<PortSettingsViewModel>(this);
        }
    }
}
