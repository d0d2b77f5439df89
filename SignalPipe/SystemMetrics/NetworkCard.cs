using System;
using System.Xml.Linq;

namespace DotNetXmppPipe.SystemMetrics
{
    public class NetworkCard
    {
        public String Name { get; set; }

        public String MacAddress { get; set; }

        public String IPAddress { get; set; }

        public String Status { get; set; }

        public XElement ToXML()
        {
            var xml = new XElement("NetworkCard",
                new XElement("Name", Name),
                new XElement("MacAddress", MacAddress),
                new XElement("IPAddress", IPAddress),
                new XElement("Status", Status));
            return xml;
        }
    }
}
