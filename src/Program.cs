/*
 * Runs FrmAddition as the application's form, passing the first command-line argument, or an empty
 * string when none is given.
 */
using System;
using System.Windows.Forms;

namespace EVMETOR.eShop.Addition
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(new FrmAddition(args.Length > 0 ? args[0] : ""));
        }
    }
}
