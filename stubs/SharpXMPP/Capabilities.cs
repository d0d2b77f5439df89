// Stand-in for the SharpXMPP library, which no registry serves: the client's identity and features (XEP-0030, XEP-0115).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using SharpXMPP.XMPP.Client.Disco.Elements;

namespace SharpXMPP.XMPP.Client.Disco.Elements
{
    public class Identity
    {
        public string Category { get; set; }
        public string IdentityType { get; set; }
        public string IdentityName { get; set; }
    }
}

namespace SharpXMPP.XMPP.Client.Capabities
{
    public class CapabilitiesManager
    {
        public Identity Identity { get; set; }
        public string Node { get; set; }
        public List<string> Features { get; set; } = new List<string>();

        // The verification string of XEP-0115, part 5.1.
        public string OurHash
        {
            get
            {
                var s = new StringBuilder(Identity.Category + "/" + Identity.IdentityType + "//" + Identity.IdentityName + "<");
                foreach (string feature in Features.OrderBy(f => f, StringComparer.Ordinal))
                {
                    s.Append(feature).Append('<');
                }
                using (var sha1 = SHA1.Create())
                {
                    return Convert.ToBase64String(sha1.ComputeHash(Encoding.UTF8.GetBytes(s.ToString())));
                }
            }
        }
    }
}
