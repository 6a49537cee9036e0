using System;
using AddinExpress.AddIns.xlSmartToolbar;

/// <summary>
/// Does the host's part: Excel (the stand-in) loads the add-in, opens a new workbook and runs its
/// window until it is closed. "/automation" starts it as automation does (UserControl false); any
/// other argument, such as "11.0", is its version.
/// </summary>
static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        var excel = new Microsoft.Office.Interop.Excel.Application();
        foreach (string arg in args)
            if (arg == "/automation")
                excel.UserControl = false;
            else
                excel.Version = arg;
        var module = new AddinModule();
        module.OnConnection(excel);
        module.LoadRibbon();
        module.OnStartupComplete();
        excel.AddWorkbook();
        // As Excel does, an exception that leaves the add-in is reported and the host goes on.
        System.Windows.Forms.Application.ThreadException += (sender, e) => Console.WriteLine(e.Exception.Message);
        System.Windows.Forms.Application.Run(excel.MainWindow);
        module.OnDisconnection();
    }
}
