// Stand-in for Media Center's hosting API (a host program that can't be had here): the host that
// an add-in's entry points are handed, and a page session that loads a page's markup and reports it
// instead of rendering it.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;

namespace Microsoft.MediaCenter.Hosting
{
    public interface IAddInModule
    {
        void Initialize(Dictionary<string, object> appInfo, Dictionary<string, object> entryPointInfo);
        void Uninitialize();
    }

    public interface IAddInEntryPoint
    {
        void Launch(AddInHost host);
    }

    public class ApplicationContext
    {
        public bool SingleInstance { get; set; }
    }

    public class AddInHost
    {
        public AddInHost()
        {
            ApplicationContext = new ApplicationContext();
            MediaCenterEnvironment = new MediaCenterEnvironment();
            Current = this;
        }

        public static AddInHost Current { get; private set; }
        public ApplicationContext ApplicationContext { get; private set; }
        public MediaCenterEnvironment MediaCenterEnvironment { get; private set; }
    }

    public class HistoryOrientedPageSession
    {
        /// <summary>
        /// Loads the markup that a resx://assembly/resources/name address names, and reports the
        /// page and the properties handed to it. Fails when the markup is not there.
        /// </summary>
        public void GoToPage(string source, IDictionary<string, object> uiProperties)
        {
            Uri address = new Uri(source);
            string[] parts = address.AbsolutePath.Trim('/').Split('/');
            ResourceManager resources = new ResourceManager(parts[0], Assembly.Load(address.Host));
            byte[] markup = resources.GetObject(parts[1]) as byte[];
            if (markup == null)
            {
                throw new ArgumentException("No markup at " + source);
            }
            Console.WriteLine("Media Center page: " + source + " (" + markup.Length + " bytes of markup)");
            foreach (KeyValuePair<string, object> property in uiProperties)
            {
                Console.WriteLine("  " + property.Key + " = " + property.Value);
            }
        }
    }
}
