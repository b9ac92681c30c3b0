using System;
using System.IO.Ports;

namespace LANLETIA.Service
{
    /// <summary>
    /// 串口服务接口，提供串口通信的核心功能抽象。
    /// 通过接口解耦串口通信与业务逻辑，便于单元测试和替换实现。
    /// </summary>
    public interface ISerialPortService
    {
        /// <summary>
        /// 获取当前串口是否已连接。
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// 连接指定的串口。
        /// </summary>
        /// <param name="name">串口名称，如 "COM1"。</param>
        /// <param name="rate">波特率，默认 9600。</param>
        /// <param name="dataBits">数据位，默认 8。</param>
        /// <param name="stopBits">停止位，默认 1 个停止位。</param>
        /// <param name="parity">校验位，默认无校验。</param>
        /// <returns>连接成功返回 true，失败返回 false。</returns>
        bool Connect(string name, int rate = 9600, int dataBits = 8,
            StopBits stopBits = StopBits.One, Parity parity = Parity.None);

        /// <summary>
        /// 断开当前串口连接并清理相关资源。
        /// </summary>
        void Disconnect();

        /// <summary>
        /// 获取系统中所有可用的串口名称。
        /// </summary>
        /// <returns>可用串口名称数组</returns>
        string[] GetPorts();

        /// <summary>
        /// 向串口发送数据。
        /// </summary>
        /// <param name="data">要发送的字节数据。</param>
        /// <returns>发送成功返回 true，失败返回 false。</returns>
        bool SendData(byte[] data);

        /// <summary>
        /// 获取当前连接的串口名称。
        /// </summary>
        /// <value>当前串口名称，未连接时为空字符串。</value>
        string GetPortName();

        /// <summary>
        /// 获取当前连接的波特率。
        /// </summary>
        /// <value>当前波特率。</value>
        int GetPortRate();

        /// <summary>
        /// 获取当前连接的数据位数。
        /// </summary>
        /// <value>当前数据位数。</value>
        int GetDataBits();

        /// <summary>
        /// 获取当前连接的停止位设置。
        /// </summary>
        /// <value>当前停止位设置。</value>
        StopBits GetStopBits();

        /// <summary>
        /// 获取当前连接的校验位设置。
        /// </summary>
        /// <value>当前校验位设置。</value>
        Parity GetParity();

        /// <summary>
        /// 当串口成功接收到数据时触发。
        /// </summary>
        event EventHandler<byte[]> DataReceived;

        /// <summary>
        /// 当发生串口错误时触发。
        /// </summary>
        event Action<ErrorData> ErrorOccurred;

        /// <summary>
        /// 当串口连接状态发生变化时触发。
        /// 参数为 true 表示已连接，false 表示已断开。
        /// </summary>
        event Action<bool> ConnectionStatusChanged;
    }
}
