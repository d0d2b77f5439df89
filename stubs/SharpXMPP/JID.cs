// Stand-in for the SharpXMPP library, which no registry serves: an XMPP address (RFC 6120, part 2.1).
namespace SharpXMPP.XMPP
{
    public class JID
    {
        public JID(string jid)
        {
            int slash = jid.IndexOf('/');
            if (slash >= 0)
            {
                Resource = jid.Substring(slash + 1);
                jid = jid.Substring(0, slash);
            }
            int at = jid.IndexOf('@');
            User = at >= 0 ? jid.Substring(0, at) : null;
            Domain = jid.Substring(at + 1);
        }

        public string User { get; }
        public string Domain { get; }
        public string Resource { get; }

        public string BareJid
        {
            get { return User == null ? Domain : User + "@" + Domain; }
        }

        public string FullJid
        {
            get { return Resource == null ? BareJid : BareJid + "/" + Resource; }
        }

        public override string ToString()
        {
            return FullJid;
        }
    }
}
