/*
 * Hides the window that GetTaskbarWindow returns for the command parameter, and is enabled only
 * while that window exists and is visible.
 */
using System.Windows;
using System.Windows.Input;

namespace PelraVio.Main.NotifyIcon.Commands
{
    public class HideSampleWindowCommand : CommandBase<HideSampleWindowCommand>
    {
        #region ICommand Members

        public override void Execute(object parameter)
        {
            Window win = GetTaskbarWindow(parameter);
            win.Hide();
            // Makes WPF query CanExecute again so bound controls reflect the new visibility.
            CommandManager.InvalidateRequerySuggested();
        }

        public override bool CanExecute(object parameter)
        {
            Window win = GetTaskbarWindow(parameter);
            return (win != null && win.IsVisible);
        }

        #endregion
    }
}
