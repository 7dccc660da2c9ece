/*
 * Extends the base API call in three ways. It scans the received command elements for
 * ChangeApiKeyTo before the base handling runs, sends the application title as an extra request
 * parameter, and replaces the update-available handling with an empty body.
 */
using AbApi;
using AbSettings;
using System.Xml.Linq;

namespace Everdoc
{
    class ApplicationTemplateApiCall : AbApiCall
    {
        override protected void HandleCommands()
        {
            foreach (XElement element in Commands)
            {
                if (element.Name == "ChangeApiKeyTo")
                {
                    HandleElementChangeApiKeyTo(element);
                }
            }

            base.HandleCommands();
        }

        protected virtual void HandleElementChangeApiKeyTo(XElement xml)
        {
            if (xml != null && !string.IsNullOrWhiteSpace(xml.Value))
            {
                G.log("Replacing key ");
                G.log("Key replaced with ");
            }
        }

        public override void AddDefaultCallParameters()
        {
            base.AddDefaultCallParameters();

            // This parameter is added after the base defaults, so the base call's parameters are
            // already in data.
            data.Add("strangeKey", AbSettings.G.S.ApplicationTitle);
        }

        override protected void HandleElementUpdateAvailableAt(XElement xml)
        {
            // If you want to provide your own web page for the updates, do it here
        }
    }
}
