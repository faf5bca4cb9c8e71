// Example for 007: a window that shows UiMain for a gateway client's .config.
// mono LmgImportExport.Example.exe <client .config> [<gateway data folder>]
// The data folder is the gateway's (its store is <data folder>/LMQ); without it, the scheduler data path
// from the registry is used, as on an installed system.
using System;
using System.Drawing;
using System.Windows.Forms;
using Dorrinex.App.Portal.LmgImportExport;
using Dorrinex.Business.Portal.LmgImportExport;
using Dorrinex.ServiceFoundation.LegacyApplicationHelper;

public static class Program
{
    [STAThread]
    public static int Main(string[] args)
    {
        if (args.Length < 1 || args.Length > 2)
        {
            Console.Error.WriteLine("usage: LmgImportExport.Example.exe <client .config> [<gateway data folder>]");
            return 1;
        }

        if (args.Length == 2)
        {
            ConfigValues.SetSchedulerPaths(null, args[1]);
        }

        Application.EnableVisualStyles();
        var form = new Form { Text = "LMG Import/Export", ClientSize = new Size(800, 450) };
        var ui = new UiMain(new LmgBo(args[0])) { Dock = DockStyle.Fill };
        ui.OnMainSystemChanged += (s, e) => Console.WriteLine($"Main system changed: queue {e.QueueId}, {e.ClientType}, {e.ApplicationData}");
        form.Controls.Add(ui);
        Application.Run(form);
        return 0;
    }
}
