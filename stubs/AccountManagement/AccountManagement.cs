// Stand-in for System.DirectoryServices.AccountManagement, which is Windows only and not in Mono.
// The members Print Release calls, done over Mono's Novell.Directory.Ldap against the
// directory in stubs/Directory. appSettings DirectoryServer (host:port, default 127.0.0.1:389) and
// DirectoryBase (the domain's DN, default dc=printrelease,dc=local) say where the domain is; it
// answers to its DNS name (the dc values joined by dots) and to that name's first label.
// Credentials are checked by a simple bind as the user's DN; look-ups are anonymous. Each server
// gets one connection for look-ups and one for binds, kept for the life of the process: closing
// a Novell.Directory.Ldap connection while its reader thread reads ends the whole process.
namespace System.DirectoryServices.AccountManagement
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Configuration;
    using Novell.Directory.Ldap;

    /// <summary>
    /// Only Domain is defined here; the library's enum also has Machine (0) and
    /// ApplicationDirectory (2).
    /// </summary>
    public enum ContextType
    {
        Domain = 1
    }

    [Flags]
    public enum ContextOptions
    {
        Negotiate = 1
    }

    public enum IdentityType
    {
        SamAccountName = 0,
        Name = 1
    }

    public class PrincipalContext : IDisposable
    {
        private static readonly string[] attributes = { "objectClass", "sAMAccountName", "displayName", "name", "member" };
        private static readonly Dictionary<string, LdapConnection> connections = new Dictionary<string, LdapConnection>();
        private string server;
        private string container;

        public PrincipalContext(ContextType contextType, string name)
            : this(contextType, name, null, null, null)
        {
        }

        public PrincipalContext(ContextType contextType, string name, string userName, string password)
            : this(contextType, name, null, userName, password)
        {
        }

        /// <summary>
        /// userName and password are ignored here, whereas the library uses them as the context's
        /// credentials for its queries; this stub always searches anonymously.
        /// </summary>
        public PrincipalContext(ContextType contextType, string name, string container, string userName, string password)
        {
            string baseDN = ConfigurationManager.AppSettings["DirectoryBase"] ?? "dc=printrelease,dc=local";
            List<string> labels = new List<string>();
            foreach (string rdn in baseDN.Split(','))
            {
                labels.Add(rdn.Substring(rdn.IndexOf('=') + 1).Trim());
            }

            string domain = string.Join(".", labels);
            if (!string.IsNullOrEmpty(name) && !name.Equals(domain, StringComparison.OrdinalIgnoreCase) && !name.Equals(labels[0], StringComparison.OrdinalIgnoreCase))
            {
                // The library throws PrincipalServerDownException when it cannot reach the domain;
                // this stub throws InvalidOperationException for any name other than the
                // configured domain or its first label.
                throw new InvalidOperationException("The server could not be contacted: no domain " + name);
            }

            this.server = ConfigurationManager.AppSettings["DirectoryServer"] ?? "127.0.0.1:389";
            this.container = string.IsNullOrEmpty(container) ? baseDN : container;
        }

        /// <summary>
        /// True when the account exists and the password binds as it.
        /// </summary>
        public bool ValidateCredentials(string userName, string password, ContextOptions options)
        {
            // An empty password would make an anonymous bind, which always succeeds
            if (string.IsNullOrEmpty(password))
            {
                return false;
            }

            Principal user = UserPrincipal.FindByIdentity(this, IdentityType.SamAccountName, userName);
            if (user == null)
            {
                return false;
            }

            // The options argument is ignored, so this is always a simple bind with the user's DN,
            // where the library with Negotiate authenticates through Kerberos or NTLM.
            return Use("bind", connection =>
            {
                try
                {
                    connection.Bind(user.DistinguishedName, password);
                    return true;
                }
                catch (LdapException ex) when (ex.ResultCode == LdapException.INVALID_CREDENTIALS)
                {
                    return false;
                }
            });
        }

        /// <summary>
        /// Empty, unlike the library's Dispose, which releases the context's connections; here the
        /// shared connections stay open for the life of the process.
        /// </summary>
        public void Dispose()
        {
        }

        internal List<Principal> Find(string filter, bool one)
        {
            return Search(container, LdapConnection.SCOPE_SUB, filter, one);
        }

        internal Principal FindByDN(string dn)
        {
            List<Principal> found = Search(dn, LdapConnection.SCOPE_BASE, "(|(objectClass=user)(objectClass=group))", true);
            return found.Count == 0 ? null : found[0];
        }

        internal static string Escape(string value)
        {
            return value.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
        }

        private List<Principal> Search(string baseDN, int scope, string filter, bool one)
        {
            return Use("search", connection =>
            {
                List<Principal> found = new List<Principal>();
                try
                {
                    LdapSearchResults results = connection.Search(baseDN, scope, filter, attributes, false);
                    while (results.hasMore())
                    {
                        LdapEntry entry = results.next();
                        // When one match is wanted, later entries are dropped and the first is
                        // kept, where the library's FindByIdentity throws MultipleMatchesException
                        // on more than one match.
                        if (!one || found.Count == 0)
                        {
                            found.Add(Principal.FromEntry(this, entry));
                        }
                    }
                }
                catch (LdapException ex) when (ex.ResultCode == LdapException.NO_SUCH_OBJECT)
                {
                }

                return found;
            });
        }

        /// <summary>
        /// Runs the operation on this server's connection of that kind, connecting (again) when it has none
        /// or the server dropped it.
        /// </summary>
        private T Use<T>(string kind, Func<LdapConnection, T> operation)
        {
            string key = kind + " " + server;
            lock (connections)
            {
                for (int attempt = 0; ; attempt++)
                {
                    LdapConnection connection;
                    if (!connections.TryGetValue(key, out connection) || !connection.Connected)
                    {
                        string[] address = server.Split(':');
                        connection = new LdapConnection();
                        connection.Connect(address[0], address.Length > 1 ? int.Parse(address[1]) : 389);
                        connections[key] = connection;
                    }

                    try
                    {
                        return operation(connection);
                    }
                    catch (LdapException ex) when (attempt == 0 && (ex.ResultCode == LdapException.SERVER_DOWN || ex.ResultCode == LdapException.CONNECT_ERROR))
                    {
                        connections.Remove(key);
                    }
                }
            }
        }
    }

    public class Principal : IDisposable
    {
        internal PrincipalContext Context;
        internal string DistinguishedName;
        internal List<string> Members = new List<string>();

        internal Principal()
        {
        }

        public string SamAccountName { get; private set; }

        public string DisplayName { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// True when this principal is in the group, directly or through groups within it.
        /// </summary>
        public bool IsMemberOf(GroupPrincipal group)
        {
            foreach (Principal member in group.GetMembers(true))
            {
                if (member.DistinguishedName.Equals(DistinguishedName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        public void Dispose()
        {
        }

        internal static Principal FromEntry(PrincipalContext context, LdapEntry entry)
        {
            LdapAttribute objectClass = entry.getAttribute("objectClass");
            Principal principal = objectClass != null && Array.IndexOf(objectClass.StringValueArray, "group") >= 0 ? (Principal)new GroupPrincipal(context) : new UserPrincipal(context);
            principal.DistinguishedName = entry.DN;
            principal.SamAccountName = First(entry, "sAMAccountName");
            principal.DisplayName = First(entry, "displayName");
            principal.Name = First(entry, "name");
            if (entry.getAttribute("member") != null)
            {
                principal.Members.AddRange(entry.getAttribute("member").StringValueArray);
            }

            return principal;
        }

        internal static Principal FindByIdentity(PrincipalContext context, string objectClass, string filter)
        {
            List<Principal> found = context.Find("(&(objectClass=" + objectClass + ")" + filter + ")", true);
            return found.Count == 0 ? null : found[0];
        }

        private static string First(LdapEntry entry, string name)
        {
            LdapAttribute attribute = entry.getAttribute(name);
            return attribute == null ? null : attribute.StringValue;
        }
    }

    public class UserPrincipal : Principal
    {
        public UserPrincipal(PrincipalContext context)
        {
            Context = context;
        }

        public static UserPrincipal FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue)
        {
            string attribute = identityType == IdentityType.Name ? "name" : "sAMAccountName";
            return (UserPrincipal)FindByIdentity(context, "user", "(" + attribute + "=" + PrincipalContext.Escape(identityValue) + ")");
        }
    }

    public class GroupPrincipal : Principal
    {
        public GroupPrincipal(PrincipalContext context)
        {
            Context = context;
        }

        public static GroupPrincipal FindByIdentity(PrincipalContext context, string identityValue)
        {
            string value = PrincipalContext.Escape(identityValue);
            // The library's FindByIdentity without an identity type also tries other identities
            // such as the distinguished name, SID and GUID; this stub matches only sAMAccountName
            // or name.
            return (GroupPrincipal)FindByIdentity(context, "group", "(|(sAMAccountName=" + value + ")(name=" + value + "))");
        }

        public static GroupPrincipal FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue)
        {
            string attribute = identityType == IdentityType.Name ? "name" : "sAMAccountName";
            return (GroupPrincipal)FindByIdentity(context, "group", "(" + attribute + "=" + PrincipalContext.Escape(identityValue) + ")");
        }

        /// <summary>
        /// The group's members; recursive gives the users of the groups within it instead of those groups.
        /// </summary>
        public PrincipalSearchResult<Principal> GetMembers(bool recursive)
        {
            List<Principal> found = new List<Principal>();
            AddMembers(found, recursive, new List<string> { DistinguishedName.ToLowerInvariant() });
            return new PrincipalSearchResult<Principal>(found);
        }

        private void AddMembers(List<Principal> found, bool recursive, List<string> groups)
        {
            foreach (string dn in Members)
            {
                Principal member = Context.FindByDN(dn);
                if (member == null)
                {
                    continue;
                }

                if (recursive && member is GroupPrincipal)
                {
                    if (!groups.Contains(member.DistinguishedName.ToLowerInvariant()))
                    {
                        groups.Add(member.DistinguishedName.ToLowerInvariant());
                        ((GroupPrincipal)member).AddMembers(found, true, groups);
                    }
                }
                else
                {
                    found.Add(member);
                }
            }
        }
    }

    public class PrincipalSearcher : IDisposable
    {
        private Principal queryFilter;

        public PrincipalSearcher(Principal queryFilter)
        {
            this.queryFilter = queryFilter;
        }

        /// <summary>
        /// Every principal of the filter's kind under the context's container.
        /// </summary>
        public PrincipalSearchResult<Principal> FindAll()
        {
            string objectClass = queryFilter is GroupPrincipal ? "group" : "user";
            // Only the filter's kind counts here, whereas in the library any properties set on the
            // filter principal also narrow the search.
            return new PrincipalSearchResult<Principal>(queryFilter.Context.Find("(objectClass=" + objectClass + ")", false));
        }

        public void Dispose()
        {
        }
    }

    public class PrincipalSearchResult<T> : IEnumerable<T>
    {
        private List<T> results;

        internal PrincipalSearchResult(List<T> results)
        {
            this.results = results;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return results.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return results.GetEnumerator();
        }
    }
}
