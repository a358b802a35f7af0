/*
 * Starts the Windows Forms message loop on the main window, which can take a program file and a
 * disk image from the command line.
 */
using System;
using System.Windows.Forms;

namespace DCPUStation
{
    static class Program
    {
        /// <summary>
        /// Usage: Program.exe [program [disk]]
        /// </summary>
        [STAThread]
        static void Main(String[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1(args));
        }
    }
}
