// Stand-in for the Livet MVVM library, written from the program's calls.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Windows.Threading;

namespace Livet
{
    public class NotificationObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        // Raised synchronously on the calling thread; listeners marshal themselves.
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Empty in this stub. Livet's ViewModel also implements IDisposable with a CompositeDisposable
    /// and a Messenger.
    /// </summary>
    public class ViewModel : NotificationObject
    {
    }

    public static class DispatcherHelper
    {
        public static Dispatcher UIDispatcher { get; set; }
    }
}

namespace Livet.Commands
{
    public class ViewModelCommand : ICommand
    {
        private readonly Action _execute;

        public ViewModelCommand(Action execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        /// <summary>
        /// Never raised here. Livet's command offers RaiseCanExecuteChanged to raise it.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute();
    }
}

// Namespaces the program imports without using anything from them.
namespace Livet.Messaging { internal static class NamespaceMarker { } }
namespace Livet.Messaging.IO { internal static class NamespaceMarker { } }
namespace Livet.Messaging.Windows { internal static class NamespaceMarker { } }
namespace Livet.EventListeners { internal static class NamespaceMarker { } }
