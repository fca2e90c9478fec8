/*
 * Sends the host's page session to the Menu page in the webmc assembly's resources, and hands that
 * page this object under the property name Application.
 */
using System.Collections.Generic;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.UI;

namespace webmc
{
    public class ForegroundApplication : ModelItem
    {
        private HistoryOrientedPageSession m_session;

        public ForegroundApplication(HistoryOrientedPageSession session, AddInHost host)
        {
            m_session = session;
        }

        public void GoToMenu()
        {
            Dictionary<string, object> properties = new Dictionary<string, object>();
            properties["Application"] = this;
            m_session.GoToPage("resx://webmc/webmc.Resources/Menu", properties);
        }
    }
}
