/*
 * Base for view models that raises PropertyChanged, with the caller's member name filled in
 * automatically.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LANLETIA.ViewModels
{
    /// <summary>
    /// 视图模型基类，提供属性变更通知
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// 值有变化时赋值并通知，返回是否变化
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
        {
            // EqualityComparer<T>.Default uses IEquatable<T> or Equals, so assigning an equal
            // value raises no event and returns false. Callers can use that result to skip
            // dependent work.
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
