/*
 * Bindable history entry pairing a Num string with a Value string, both set through the base
 * SetProperty so bound views get change notifications.
 */
using LANLETIA.ViewModels;

namespace LANLETIA.Models
{
    /// <summary>
    /// 历史记录数据模型
    /// </summary>
    public class HistoryModel : ViewModelBase
    {
        private string _num;
        private string _value;

        public string Num
        {
            get => _num;
            set => SetProperty(ref _num, value);
        }

        public string Value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }
    }
}
