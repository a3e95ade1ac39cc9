/*
 * An ICommand that calls Open on the MainWindow passed to its constructor whenever it executes.
 * CanExecute always returns true, and CanExecuteChanged is never raised.
 */
using System;

namespace PelraVio.Main
{
    public class DobileClickCommand:System.Windows.Input.ICommand
    {
        public MainWindow mw;
        public DobileClickCommand(MainWindow mw)
        {
            this.mw = mw;
        }
        public void Execute(object parameter)
        {
            mw.Open();
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;
    }
}
