/*
 * Holds the shared serial and dialog services in settable static properties, and defines ErrorData
 * as an error key with its message arguments.
 */
namespace LANLETIA.Service;

public static class ServiceContainer
{
    public static ISerialPortService? SerialService { get; set; }
    
    public static IDialogService? DialogService { get; set; }
}

/// <summary>
/// 通知事件内容
/// </summary>
public class ErrorData(string key, params string[] args)
{
    public string Key { get; set; } = key;
    public string[] Args { get; set; } = args;

}
