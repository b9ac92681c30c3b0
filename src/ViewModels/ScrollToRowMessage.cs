/*
 * Holds a single settable integer, Type, as the whole message payload.
 */
namespace LANLETIA.ViewModels
{
    /// <summary>
    /// 信使，用于在不同的ViewModel之间传递消息
    /// </summary>
    public class ScrollToRowMessage
    {
        public int Type { get; set; }
    }
}
