/*
 * Two ICommand adapters for WPF bindings that run caller-supplied delegates. The untyped command
 * can also take a CanExecute predicate. Both forward CanExecuteChanged to
 * CommandManager.RequerySuggested, so WPF re-queries them on its own and neither raises the event
 * itself. The generic one casts the command parameter to T.
 */
using System;
using System.Windows.Input;

namespace LANLETIA.Commands
{
    /// <summary>
    /// 通用命令，CanExecute 随 CommandManager.RequerySuggested 重新查询
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object?> _execute;
        private readonly Func<object?, bool>? _canExecute;

        /// <summary>
        /// Wraps parameterless delegates so that they ignore the command parameter. A null
        /// canExecute stays null, so CanExecute then returns true.
        /// </summary>
        public RelayCommand(Action execute, Func<bool>? canExecute = null)
            : this(_ => execute(), canExecute == null ? null : _ => canExecute())
        {
        }

        public RelayCommand(Action<object?> execute, Func<object?, bool>? canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler? CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object? parameter) => _canExecute?.Invoke(parameter) ?? true;

        public void Execute(object? parameter) => _execute(parameter);
    }

    /// <summary>
    /// 带类型参数的命令
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public RelayCommand(Action<T> execute)
        {
            _execute = execute;
        }

        public event EventHandler? CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <summary>
        /// The typed command is always enabled and has no predicate.
        /// </summary>
        public bool CanExecute(object? parameter) => true;

        /// <summary>
        /// A null parameter with a value-type T fails on unboxing, and a parameter of another type
        /// throws InvalidCastException.
        /// </summary>
        public void Execute(object? parameter) => _execute((T)parameter!);
    }
}
