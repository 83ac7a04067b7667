/*
 * Opens MainWindow and runs its message loop until it closes.
 */
using System;
using System.Windows.Forms;

namespace TORRADOR8x8Cube
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new MainWindow());
        }
    }
}
