/*
 * Opens windows for view models: each show method builds the window, binds the view model as
 * DataContext and makes the main window its owner. CloseDialog later finds the window again
 * through that DataContext.
 */
using System;
using System.Windows;

namespace LANLETIA.Service;

/// <summary>
/// Finds a window by naming convention: FooViewModel maps to LANLETIA.Views.FooWindow, which needs a
/// public parameterless constructor.
/// </summary>
public class DialogService : IDialogService
{
    public bool? ShowDialog<TViewModel>(TViewModel viewModel, string title = "")
    {
        string viewModelName = typeof(TViewModel).Name;
        // Replace changes every "ViewModel" in the name. Type.GetType with a bare name searches
        // only the calling assembly and the core library, so a window type found nowhere there
        // throws InvalidOperationException.
        string viewName = viewModelName.Replace("ViewModel", "Window");

        Type? viewType = Type.GetType("LANLETIA.Views." + viewName);
        if (viewType == null)
        {
            throw new InvalidOperationException("未找到对应的窗口: " + viewName);
        }

        var view = (Window)Activator.CreateInstance(viewType)!;
        // An empty title keeps the window's own.
        if (!string.IsNullOrEmpty(title)) view.Title = title;
        view.DataContext = viewModel;
        view.Owner = Application.Current.MainWindow;
        // Blocks until the window closes, then returns its DialogResult.
        return view.ShowDialog();
    }

    public void ShowWindow<TViewModel>(TViewModel viewModel, string title = "")
    {
        string viewModelName = typeof(TViewModel).Name;
        string viewName = viewModelName.Replace("ViewModel", "Window");

        Type? viewType = Type.GetType("LANLETIA.Views." + viewName);
        if (viewType == null)
        {
            throw new InvalidOperationException("未找到对应的窗口: " + viewName);
        }

        var view = (Window)Activator.CreateInstance(viewType)!;
        if (!string.IsNullOrEmpty(title)) view.Title = title;
        view.DataContext = viewModel;
        view.Owner = Application.Current.MainWindow;
        view.Show();
    }

    public void CloseDialog<TViewModel>(TViewModel viewModel)
    {
        Window? window = GetWindowByViewModel(viewModel);
        if (window != null)
        {
            // Setting DialogResult is what makes ShowDialog return true. WPF allows it only on a
            // window opened with ShowDialog and throws for one opened by ShowWindow.
            window.DialogResult = true;
            window.Close();
        }
    }

    private Window? GetWindowByViewModel<TViewModel>(TViewModel viewModel)
    {
        foreach (Window window in Application.Current.Windows)
        {
            // Matches by reference, so the same instance given to the show method is needed. With
            // no match CloseDialog does nothing.
            if (window.DataContext == (object?)viewModel)
                return window;
        }
        return null;
    }
}
