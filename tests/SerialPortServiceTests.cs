/*
 * Checks that the serial service reports failure without hardware present: connecting to an
 * unknown port and sending while disconnected.
 */
using LANLETIA.Service;
using Xunit;

namespace LANLETIA.Tests;

public class SerialPortServiceTests
{
    [Fact]
    public void ConnectToAPortTheSystemDoesNotListFailsWithSerialErr()
    {
        using var service = new SerialPortService();
        ErrorData? error = null;
        service.ErrorOccurred += e => error = e;

        // A port name that no system lists, so Connect fails, raises ErrorOccurred with key
        // serial_err and leaves the service disconnected.
        Assert.False(service.Connect("LANLETIA_NO_SUCH_PORT"));
        Assert.Equal("serial_err", error?.Key);
        Assert.False(service.IsConnected);
    }

    [Fact]
    public void SendWhileNotConnectedFails()
    {
        using var service = new SerialPortService();
        Assert.False(service.SendData([0x05]));
    }
}
