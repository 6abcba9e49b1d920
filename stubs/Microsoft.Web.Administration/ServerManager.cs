// Stand-in for IIS's Microsoft.Web.Administration, which NuGet does not serve and which needs IIS.
// It has only the members the updater calls. The sites come from an applicationHost.config-like
// file whose path is in the environment variable IIS_APPLICATIONHOST_CONFIG:
//   <configuration><system.applicationHost><sites>
//     <site name="GaldevioWebScada" state="Started" />
//   </sites></system.applicationHost></configuration>
// No variable or no file means no sites. Start() and Stop() write the site's state back to it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public class ServerManager
    {
        private readonly SiteCollection sites = new SiteCollection();

        public ServerManager()
        {
            string path = Environment.GetEnvironmentVariable("IIS_APPLICATIONHOST_CONFIG");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return;
            XDocument doc = XDocument.Load(path);
            foreach (XElement element in doc.Descendants("sites").Elements("site"))
                sites.Add(new Site(path, (string)element.Attribute("name")));
        }

        public SiteCollection Sites
        {
            get { return sites; }
        }
    }

    public class SiteCollection
    {
        private readonly List<Site> items = new List<Site>();

        internal void Add(Site site)
        {
            items.Add(site);
        }

        public int Count
        {
            get { return items.Count; }
        }

        public Site this[int index]
        {
            get { return items[index]; }
        }
    }

    public class Site
    {
        private readonly string configPath;

        internal Site(string configPath, string name)
        {
            this.configPath = configPath;
            Name = name;
        }

        public string Name { get; private set; }

        public void Start()
        {
            SetState("Started");
        }

        public void Stop()
        {
            SetState("Stopped");
        }

        private void SetState(string state)
        {
            XDocument doc = XDocument.Load(configPath);
            XElement element = doc.Descendants("sites").Elements("site").First(e => (string)e.Attribute("name") == Name);
            element.SetAttributeValue("state", state);
            doc.Save(configPath);
        }
    }
}
