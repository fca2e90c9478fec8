// Stand-in for Media Center's part in starting an add-in: creates the entry point named by its type
// (for example webmc.WebmcBackgroundAddIn) and an AddInHost, then calls Initialize and Launch.
// Ctrl+C calls Uninitialize.
using System;
using System.Collections.Generic;
using Microsoft.MediaCenter.Hosting;

namespace MediaCenterHost
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: MediaCenterHost.exe <entry point type, e.g. webmc.WebmcBackgroundAddIn>");
                return 2;
            }
            Type type = Type.GetType(args[0].Contains(",") ? args[0] : args[0] + ", webmc", true);
            IAddInModule addIn = (IAddInModule)Activator.CreateInstance(type);
            addIn.Initialize(new Dictionary<string, object>(), new Dictionary<string, object>());
            Console.CancelKeyPress += delegate (object sender, ConsoleCancelEventArgs e)
            {
                e.Cancel = true;
                addIn.Uninitialize();
            };
            ((IAddInEntryPoint)addIn).Launch(new AddInHost());
            return 0;
        }
    }
}
