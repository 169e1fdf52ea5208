// Stand-in for System.DirectoryServices.AccountManagement, which is Windows only and not in Mono.
// The members Print Release calls, done over Mono's System.DirectoryServices (LDAP) against the
// directory in stubs/Directory. appSettings DirectoryServer (host:port, default 127.0.0.1:389) and
// DirectoryBase (the domain's DN, default dc=printrelease,dc=local) say where the domain is; it
// answers to its DNS name (the dc values joined by dots) and to that name's first label.
// Credentials are checked by a simple bind as the user's DN; look-ups are anonymous.
namespace System.DirectoryServices.AccountManagement
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Configuration;
    using System.DirectoryServices;
    using Novell.Directory.Ldap;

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
        private static readonly string[] attributes = { "entryDN", "objectClass", "sAMAccountName", "displayName", "name", "member" };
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

            try
            {
                using (DirectoryEntry entry = new DirectoryEntry(Path(user.DistinguishedName), user.DistinguishedName, password))
                {
                    return entry.Properties.Count > 0;
                }
            }
            catch (LdapException ex)
            {
                if (ex.ResultCode == LdapException.INVALID_CREDENTIALS)
                {
                    return false;
                }

                throw;
            }
        }

        public void Dispose()
        {
        }

        internal List<Principal> Find(string filter, bool one)
        {
            List<Principal> found = new List<Principal>();
            using (DirectoryEntry root = new DirectoryEntry(Path(container)))
            using (DirectorySearcher search = new DirectorySearcher(root, filter, attributes, SearchScope.Subtree))
            {
                if (one)
                {
                    SearchResult result = search.FindOne();
                    if (result != null)
                    {
                        found.Add(Principal.FromResult(this, result));
                    }
                }
                else
                {
                    foreach (SearchResult result in search.FindAll())
                    {
                        found.Add(Principal.FromResult(this, result));
                    }
                }
            }

            return found;
        }

        internal Principal FindByDN(string dn)
        {
            using (DirectoryEntry entry = new DirectoryEntry(Path(dn)))
            using (DirectorySearcher search = new DirectorySearcher(entry, "(|(objectClass=user)(objectClass=group))", attributes, SearchScope.Base))
            {
                SearchResult result = search.FindOne();
                return result == null ? null : Principal.FromResult(this, result);
            }
        }

        internal static string Escape(string value)
        {
            return value.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
        }

        private string Path(string dn)
        {
            return "LDAP://" + server + "/" + dn;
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

        internal static Principal FromResult(PrincipalContext context, SearchResult result)
        {
            Principal principal = result.Properties["objectClass"].Contains("group") ? (Principal)new GroupPrincipal(context) : new UserPrincipal(context);
            principal.DistinguishedName = (string)result.Properties["entryDN"][0];
            principal.SamAccountName = First(result, "sAMAccountName");
            principal.DisplayName = First(result, "displayName");
            principal.Name = First(result, "name");
            if (result.Properties["member"] != null)
            {
                foreach (object member in result.Properties["member"])
                {
                    principal.Members.Add((string)member);
                }
            }

            return principal;
        }

        internal static Principal FindByIdentity(PrincipalContext context, string objectClass, string filter)
        {
            List<Principal> found = context.Find("(&(objectClass=" + objectClass + ")" + filter + ")", true);
            return found.Count == 0 ? null : found[0];
        }

        private static string First(SearchResult result, string name)
        {
            ResultPropertyValueCollection values = result.Properties[name];
            return values == null || values.Count == 0 ? null : (string)values[0];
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
