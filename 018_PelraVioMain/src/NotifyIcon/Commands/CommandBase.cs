using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace PelraVio.Main.NotifyIcon.Commands
{
    /// <summary>
    /// The base of the tray menu's commands: a markup extension, so the XAML writes
    /// Command="{commands:ShowSampleWindowCommand}", that hands out one shared command of type T.
    /// The command parameter is the window itself or an element inside it (such as the
    /// TaskbarIcon).
    /// </summary>
    public abstract class CommandBase<T> : MarkupExtension, ICommand where T : class, ICommand, new()
    {
        private static T command;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (command == null)
            {
                command = new T();
            }
            return command;
        }

        /// <summary>
        /// Raised whenever WPF requeries commands, so Show and Hide follow the window's visibility.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public abstract void Execute(object parameter);

        public abstract bool CanExecute(object parameter);

        /// <summary>
        /// The window the parameter is or sits in; the program's main window when the parameter is
        /// in none (the tray icon lives outside the window's tree).
        /// </summary>
        protected Window GetTaskbarWindow(object parameter)
        {
            DependencyObject element = parameter as DependencyObject;
            while (element != null && !(element is Window))
            {
                DependencyObject parent = LogicalTreeHelper.GetParent(element);
                if (parent == null && (element is Visual || element is System.Windows.Media.Media3D.Visual3D))
                {
                    parent = VisualTreeHelper.GetParent(element);
                }
                element = parent;
            }
            Window window = element as Window;
            if (window == null && Application.Current != null)
            {
                window = Application.Current.MainWindow;
            }
            return window;
        }
    }
}
