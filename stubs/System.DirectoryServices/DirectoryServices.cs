// Stand-in for Windows' System.DirectoryServices (ADSI), with only the members that uapman uses.
// It does the LDAP work through Mono's Novell.Directory.Ldap, reading paths as ADSI does:
// LDAP://server/DN, LDAP://server (the server's root) and LDAP://DN (the logged-on user's domain).
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using Novell.Directory.Ldap;

namespace System.DirectoryServices
{
    public enum SearchScope
    {
        Base,
        OneLevel,
        Subtree
    }

    public class DirectoryEntry : Component
    {
        private const string OctetStringSyntax = "1.3.6.1.4.1.1466.115.121.1.40";
        private PropertyCollection _properties;

        internal string Server { get; }
        internal string DistinguishedName { get; }

        public DirectoryEntry(string path)
        {
            string rest = path.Substring("LDAP://".Length);
            int slash = rest.IndexOf('/');
            if (slash >= 0)
            {
                Server = rest.Substring(0, slash);
                DistinguishedName = rest.Substring(slash + 1);
            }
            else if (rest.Contains("="))
            {
                Server = Environment.UserDomainName;
                DistinguishedName = rest;
            }
            else
            {
                Server = rest;
                DistinguishedName = "";
            }
        }

        public PropertyCollection Properties
        {
            get { return _properties ?? (_properties = Load()); }
        }

        public Guid Guid
        {
            get { return new Guid((byte[])Properties["objectGUID"].Value); }
        }

        /// <summary>
        /// Does nothing in this stub, since every lookup opens and disconnects its own connection;
        /// in System.DirectoryServices, Close releases the entry's underlying directory object.
        /// </summary>
        public void Close()
        {
        }

        internal static LdapConnection Connect(string server)
        {
            var connection = new LdapConnection();
            // Connects without binding, so requests go out anonymously, whereas
            // System.DirectoryServices binds with the current user's credentials by default.
            connection.Connect(server, 389);
            return connection;
        }

        // Reads the entry's attributes; octet-string values, by the server's schema, come as byte[].
        private PropertyCollection Load()
        {
            LdapConnection connection = Connect(Server);
            try
            {
                LdapSchema schema = connection.FetchSchema(connection.GetSchemaDN());
                LdapSearchResults results = connection.Search(DistinguishedName, LdapConnection.SCOPE_BASE, "(objectClass=*)", null, false);
                var properties = new PropertyCollection();
                foreach (LdapAttribute attribute in results.next().getAttributeSet())
                {
                    LdapAttributeSchema type = schema.getAttributeSchema(attribute.Name);
                    bool binary = type != null && type.SyntaxString == OctetStringSyntax;
                    var values = new List<object>();
                    foreach (sbyte[] value in attribute.ByteValueArray)
                    {
                        byte[] bytes = Array.ConvertAll(value, b => (byte)b);
                        // Every value that is not an octet string becomes a UTF-8 string here,
                        // whereas System.DirectoryServices returns typed values, such as int for
                        // integer attributes.
                        values.Add(binary ? (object)bytes : Encoding.UTF8.GetString(bytes));
                    }
                    properties.Add(attribute.Name, values);
                }
                return properties;
            }
            finally
            {
                connection.Disconnect();
            }
        }
    }

    public class PropertyCollection
    {
        private readonly Dictionary<string, PropertyValueCollection> _values =
            new Dictionary<string, PropertyValueCollection>(StringComparer.OrdinalIgnoreCase);

        public PropertyValueCollection this[string propertyName]
        {
            get
            {
                PropertyValueCollection values;
                return _values.TryGetValue(propertyName, out values) ? values : new PropertyValueCollection(new List<object>());
            }
        }

        internal void Add(string propertyName, List<object> values)
        {
            _values[propertyName] = new PropertyValueCollection(values);
        }
    }

    public class PropertyValueCollection
    {
        private readonly List<object> _values;

        internal PropertyValueCollection(List<object> values)
        {
            _values = values;
        }

        // null when the entry lacks the property, the value when it has one, object[] when several.
        public object Value
        {
            get
            {
                if (_values.Count == 0) return null;
                return _values.Count == 1 ? _values[0] : _values.ToArray();
            }
        }
    }

    public class DirectorySearcher : Component
    {
        private readonly DirectoryEntry _searchRoot;

        public DirectorySearcher(DirectoryEntry searchRoot)
        {
            _searchRoot = searchRoot;
        }

        public SearchScope SearchScope { get; set; } = SearchScope.Subtree;
        public string Filter { get; set; } = "(objectClass=*)";

        // The first entry that matches the filter, or null when none does.
        public SearchResult FindOne()
        {
            LdapConnection connection = DirectoryEntry.Connect(_searchRoot.Server);
            try
            {
                LdapSearchResults results = connection.Search(_searchRoot.DistinguishedName, (int)SearchScope, Filter, new[] { "1.1" }, false);
                return results.hasMore() ? new SearchResult(_searchRoot.Server, results.next().DN) : null;
            }
            finally
            {
                connection.Disconnect();
            }
        }
    }

    public class SearchResult
    {
        private readonly string _path;

        internal SearchResult(string server, string distinguishedName)
        {
            _path = "LDAP://" + server + "/" + distinguishedName;
        }

        public DirectoryEntry GetDirectoryEntry()
        {
            return new DirectoryEntry(_path);
        }
    }
}
