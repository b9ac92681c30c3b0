/*
 * Manages one serial port: Connect checks the name against the system's port list, opens the port
 * and reports through ConnectionStatusChanged and ErrorOccurred. ErrorOccurred carries a text key
 * and details. Incoming bytes are gathered under a lock and passed to DataReceived as one array
 * once at least three have arrived; a silence of more than 20 ms between callbacks discards
 * unfinished data. These events run on the port's background thread, so handlers that touch the UI
 * must dispatch to it. The getters return the port's settings, or Connect's defaults when there is
 * no port.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace LANLETIA.Service;

/// <summary>
/// 串行端口服务类，实现 ISerialPortService 接口。
/// </summary>
public class SerialPortService : ISerialPortService, IDisposable
{
    /// <summary>
    /// Null until Connect builds a port, and null again after Disconnect.
    /// </summary>
    private SerialPort? _serialPort;

    // 指示串口是否已连接。
    public bool IsConnected => _serialPort?.IsOpen ?? false;

    // 线程安全锁
    private readonly object _bufferLock = new object();
    //接收缓冲区
    private List<byte> _receiveBuffer = new List<byte>();
    //上次接收时间
    private DateTime _lastByteTime = DateTime.Now;

    // 字节间最大允许间隔 (ms)
    private readonly int _interFrameTimeoutMs = 20;

    /// <summary>
    /// 事件：当接收到数据时触发。
    /// </summary>
    public event EventHandler<byte[]>? DataReceived;

    /// <summary>
    /// 事件：当发生错误时触发。
    /// </summary>
    public event Action<ErrorData>? ErrorOccurred;

    /// <summary>
    /// 事件：当连接状态发生变化时触发。
    /// </summary>
    public event Action<bool>? ConnectionStatusChanged;

    /// <summary>
    /// 连接指定的串口。
    /// </summary>
    /// <param name="name">串口名称。</param>
    /// <param name="rate">波特率。默认为 9600。</param>
    /// <param name="dataBits">数据位。默认为 8。</param>
    /// <param name="stopBits">停止位。默认为 1。</param>
    /// <param name="parity">校验位。默认为 None。</param>
    /// <returns>如果成功连接，则为 true；否则为 false。</returns>
    public bool Connect(string name, int rate = 9600, int dataBits = 8, StopBits stopBits = StopBits.One, Parity parity = Parity.None)
    {
        try
        {
            var names = SerialPort.GetPortNames();
            // Contains compares names case-sensitively, so the name must match the GetPorts output
            // exactly.
            if (names == null || !names.Contains(name))
            {
                ErrorOccurred?.Invoke(new ErrorData("serial_err"));
                return false;
            }
            
            // Closes any earlier port so the new one does not find it held.
            Disconnect();
            _serialPort = new SerialPort
            {
                PortName = name,
                BaudRate = rate,
                Parity = parity,
                DataBits = dataBits,
                StopBits = stopBits,
                Handshake = Handshake.None,
                //缓冲区大小
                ReadBufferSize = 65536,
                WriteBufferSize = 8192
            };

            _serialPort.DataReceived += SerialPort_DataReceived;
            _serialPort.ErrorReceived += SerialPort_ErrorReceived;
            // Handlers are attached before Open. If Open throws, the closed port stays in
            // _serialPort: IsConnected is false, but GetPortName still returns its name.
            _serialPort.Open();
            ConnectionStatusChanged?.Invoke(true);
            return true;
        }
        catch (UnauthorizedAccessException)
        {
            // Open throws UnauthorizedAccessException when access is denied, as when another
            // program holds the port.
            ErrorOccurred?.Invoke(new ErrorData("serial_ocuupied", _serialPort!.PortName));
            return false;
        }
        catch (Exception ex)
        {
            ErrorOccurred?.Invoke(new ErrorData("serial_open_fail", ex.Message));
            return false;
        }
    }

    /// <summary>
    /// 获取所有可用的串口名称。
    /// </summary>
    /// <returns>所有可用的串口名称。</returns>
    public string[] GetPorts()
    {
        return SerialPort.GetPortNames();
    }

    /// <summary>
    /// 断开当前连接的串口。
    /// </summary>
    public void Disconnect()
    {
        // A null or closed port is left as it is and raises no ConnectionStatusChanged.
        if (_serialPort != null && _serialPort.IsOpen)
        {
            _serialPort.DataReceived -= SerialPort_DataReceived;
            _serialPort.Close();
            _serialPort.Dispose();
            _serialPort = null;
            ConnectionStatusChanged?.Invoke(false);
        }
    }

    /// <summary>
    /// 向连接的串口发送数据。
    /// </summary>
    /// <param name="data">要发送的字节数组。</param>
    /// <returns>如果发送成功，则为 true；否则为 false。</returns>
    public bool SendData(byte[] data)
    {
        // Returns false without raising ErrorOccurred; write exceptions also just give false.
        if (!IsConnected)
        {
            return false;
        }
        try
        {
            // Logs the bytes as hex pairs such as 01-03-0A.
            Console.WriteLine($"串口发送数据：{BitConverter.ToString(data)}，发送时间：{string.Format("{0:HH: mm: ss.fff}", DateTime.Now)}");
            _serialPort!.Write(data, 0, data.Length);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// 串口数据接收事件处理程序。
    /// </summary>
    private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
    {
        try
        {
            if (_serialPort != null && _serialPort.IsOpen)
            {
                // The lock keeps concurrent callbacks from interleaving on _receiveBuffer and
                // _lastByteTime.
                lock (_bufferLock)
                {
                    // 1. 检查超时
                    var now = DateTime.Now;
                    // The gap is timed between callbacks, not between bytes. Example: 2 bytes
                    // arrive, then 5 more 30 ms later; the 2 are dropped and the 5 are published
                    // alone. If the 5 came within 20 ms, all 7 would be published together.
                    if ((now - _lastByteTime).TotalMilliseconds > _interFrameTimeoutMs && _receiveBuffer.Count > 0)
                    {
                        _receiveBuffer.Clear();
                    }
                    _lastByteTime = now;

                    int bytesToRead = _serialPort.BytesToRead;
                    if (bytesToRead == 0) return;

                    // 2. 读取数据    
                    byte[] tempBuffer = new byte[bytesToRead];
                    _serialPort.Read(tempBuffer, 0, bytesToRead);
                    _receiveBuffer.AddRange(tempBuffer);

                    // 3. 数据解析
                    if (_receiveBuffer.Count >= 3)
                    {
                        
                        // Fewer than three bytes wait for the next callback. Otherwise everything
                        // gathered goes out as one array, so two frames in one read are published
                        // together.
                        byte[] repayload = _receiveBuffer.ToArray();
                        // Subscribers run inside the lock on the port thread. If one throws, the
                        // catch reports it and the buffer is not cleared.
                        DataReceived?.Invoke(this, repayload);
                        // 清空缓冲区
                        _receiveBuffer.Clear();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            ErrorOccurred?.Invoke(new ErrorData("data_err", ex.Message));
        }
    }

    /// <summary>
    /// 串口错误接收事件处理程序。
    /// </summary>
    private void SerialPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
    {
        // EventType names the line error, for example Frame, Overrun or RXParity.
        ErrorOccurred?.Invoke(new ErrorData("serial_err", e.EventType.ToString()));
    }

    /// <summary>
    /// 获取串口名称。
    /// </summary>
    /// <returns>串口名称。</returns>
    public string GetPortName()
    {
        return _serialPort?.PortName ?? "";
    }

    /// <summary>
    /// 获取波特率。
    /// </summary>
    /// <returns>波特率。</returns>
    public int GetPortRate()
    {
        // These defaults equal Connect's parameter defaults, so a settings form can show them
        // before any connection.
        return _serialPort==null ? 9600 : _serialPort.BaudRate;
    }

    public int GetDataBits()
    {
        return _serialPort==null ? 8 : _serialPort.DataBits;
    }

    public StopBits GetStopBits()
    {
        return _serialPort==null ? StopBits.One : _serialPort.StopBits;
    }

    public Parity GetParity()
    {
        return _serialPort==null ? Parity.None : _serialPort.Parity;
    }

    public void Dispose()
    {
        Disconnect();
        GC.SuppressFinalize(this);
    }
}
