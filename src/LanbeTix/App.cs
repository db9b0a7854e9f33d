/*
 * Starts a WPF Application on an STA thread and runs MainWindow until the application shuts down.
 */
using System;
using System.Windows;

namespace LanbeTix
{
    public static class App
    {
        [STAThread]
        public static void Main()
        {
            new Application().Run(new MainWindow());
        }
    }
}
