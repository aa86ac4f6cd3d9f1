using System;
using System.Windows;

namespace FireBird_Config_Tool.Services
{
    /// <summary>
    /// Production IDispatcherWrapper: runs the action synchronously on the application's UI thread.
    /// </summary>
    public class DispatcherWrapper : IDispatcherWrapper
    {
        public void Invoke(Action action) => Application.Current.Dispatcher.Invoke(action);
    }
}
