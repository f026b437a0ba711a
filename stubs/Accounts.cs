// Stand-in for the local account database as the program reaches it: ADSI's WinNT provider
// (System.DirectoryServices, LDAP only in Mono), Domain.GetComputerDomain (not implemented in
// Mono), System.DirectoryServices.AccountManagement (not shipped with Mono) and the SID and name
// lookup of System.Security.Principal (Mono maps only a few well-known SIDs). Compiled into the
// program only off Windows. Every answer comes from the account classes of the WMI stand-in's
// repository (Management.cs): Win32_UserAccount, Win32_Group, Win32_SystemAccount, the
// memberships of Win32_GroupUser and Win32_ComputerSystem.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Xml;

namespace System.DirectoryServices
{
    public class DirectoryEntry : IDisposable
    {
        private string host;
        // Null for the computer itself.
        private XmlElement account;

        // "WinNT://HOST,computer" or "WinNT://HOST"
        public DirectoryEntry(string path)
        {
            host = path.Substring("WinNT://".Length).Split(',')[0];
        }

        // A member as Invoke("members") hands it on.
        public DirectoryEntry(object adsObject)
        {
            account = ((DirectoryEntry)adsObject).account;
        }

        private DirectoryEntry(XmlElement account)
        {
            this.account = account;
        }

        public string Name
        {
            get { return account == null ? host : account.GetAttribute("Name"); }
        }

        public string SchemaClassName
        {
            get { return account == null ? "Computer" : (account.Name == "Win32_Group" ? "Group" : "User"); }
        }

        public DirectoryEntries Children
        {
            get
            {
                // Only users and groups are listed here, while the real WinNT provider also lists
                // a computer's other objects, such as its services.
                return new DirectoryEntries(LocalAccounts.local("Win32_UserAccount", host).Concat(LocalAccounts.local("Win32_Group", host))
                    .Select(a => new DirectoryEntry(a)));
            }
        }

        public object Invoke(string methodName, params object[] args)
        {
            if (methodName.ToLower() != "members" || SchemaClassName != "Group")
            {
                throw new COMException("Unknown name: " + methodName);
            }
            return LocalAccounts.members(account).Select(a => new DirectoryEntry(a)).ToList();
        }

        public void Dispose()
        {
        }
    }

    public class DirectoryEntries : IEnumerable
    {
        private List<DirectoryEntry> entries;

        internal DirectoryEntries(IEnumerable<DirectoryEntry> entries)
        {
            this.entries = entries.ToList();
        }

        public DirectoryEntry Find(string name, string schemaClassName)
        {
            DirectoryEntry entry = entries.FirstOrDefault(e => String.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase)
                && String.Equals(e.SchemaClassName, schemaClassName, StringComparison.OrdinalIgnoreCase));
            if (entry == null)
            {
                throw new COMException("The " + schemaClassName + " name could not be found: " + name);
            }
            return entry;
        }

        public IEnumerator GetEnumerator()
        {
            return entries.GetEnumerator();
        }
    }

    /// <summary>
    /// Lookups in the account classes of the WMI repository.
    /// </summary>
    internal static class LocalAccounts
    {
        internal static IEnumerable<XmlElement> all()
        {
            return Repository.instances("Win32_UserAccount").Concat(Repository.instances("Win32_Group"))
                .Concat(Repository.instances("Win32_SystemAccount"));
        }

        internal static IEnumerable<XmlElement> local(string className, string host)
        {
            return Repository.instances(className).Where(a => String.Equals(a.GetAttribute("Domain"), host, StringComparison.OrdinalIgnoreCase));
        }

        // "Name" or "DOMAIN\Name"; null when there is no such account.
        internal static XmlElement byName(string account)
        {
            string[] parts = account.Split('\\');
            return all().FirstOrDefault(a => String.Equals(a.GetAttribute("Name"), parts[parts.Length - 1], StringComparison.OrdinalIgnoreCase)
                && (parts.Length == 1 || String.Equals(a.GetAttribute("Domain"), parts[0], StringComparison.OrdinalIgnoreCase)));
        }

        internal static XmlElement bySid(string sid)
        {
            return all().FirstOrDefault(a => String.Equals(a.GetAttribute("SID"), sid, StringComparison.OrdinalIgnoreCase));
        }

        // The direct members of a group, from Win32_GroupUser.
        internal static IEnumerable<XmlElement> members(XmlElement group)
        {
            return Repository.instances("Win32_GroupUser")
                .Where(gu => String.Equals(gu.GetAttribute("GroupComponent"), group.GetAttribute("Name"), StringComparison.OrdinalIgnoreCase))
                .Select(gu => byName(gu.GetAttribute("PartComponent")))
                .Where(a => a != null)
                .ToList();
        }
    }
}

namespace System.DirectoryServices.ActiveDirectory
{
    public class ActiveDirectoryObjectNotFoundException : Exception
    {
        public ActiveDirectoryObjectNotFoundException(string message) : base(message) { }
    }

    public class Domain
    {
        public string Name { get; private set; }

        public static Domain GetComputerDomain()
        {
            XmlElement computer = Repository.instances("Win32_ComputerSystem").FirstOrDefault();
            if (computer == null || !String.Equals(computer.GetAttribute("PartOfDomain"), "True", StringComparison.OrdinalIgnoreCase))
            {
                throw new ActiveDirectoryObjectNotFoundException("The computer is not joined to a domain.");
            }
            return new Domain { Name = computer.GetAttribute("Domain") };
        }
    }
}

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Machine = 0
    }

    public class PrincipalContext
    {
        public PrincipalContext(ContextType contextType)
        {
        }
    }

    public class Principal
    {
        internal XmlElement account;

        public string Name
        {
            get { return account.GetAttribute("Name"); }
        }
    }

    public class PrincipalSearchResult<T> : IEnumerable<T>
    {
        private List<T> results;

        internal PrincipalSearchResult(IEnumerable<T> results)
        {
            this.results = results.ToList();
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

    public class GroupPrincipal : Principal
    {
        // A local group by name or SID; null when there is none.
        public static GroupPrincipal FindByIdentity(PrincipalContext context, string identityValue)
        {
            // Only a bare name or an SID string is matched here. The real FindByIdentity also
            // accepts other identity forms, such as a name prefixed with the machine's name.
            XmlElement group = LocalAccounts.local("Win32_Group", Environment.MachineName).FirstOrDefault(g =>
                String.Equals(g.GetAttribute("Name"), identityValue, StringComparison.OrdinalIgnoreCase)
                || String.Equals(g.GetAttribute("SID"), identityValue, StringComparison.OrdinalIgnoreCase));
            return group == null ? null : new GroupPrincipal { account = group };
        }

        // With recursive, a member group gives its own members in its place.
        public PrincipalSearchResult<Principal> GetMembers(bool recursive)
        {
            List<XmlElement> found = new List<XmlElement>();
            collectMembers(account, recursive, new HashSet<string>(), found);
            // Every member comes back as a plain Principal here, so a type test for GroupPrincipal
            // or UserPrincipal never succeeds. The real GetMembers returns the matching subclass.
            return new PrincipalSearchResult<Principal>(found.Select(a => new Principal { account = a }));
        }

        private static void collectMembers(XmlElement group, bool recursive, HashSet<string> seen_groups, List<XmlElement> found)
        {
            seen_groups.Add(group.GetAttribute("SID"));
            foreach (XmlElement member in LocalAccounts.members(group))
            {
                if (recursive && member.Name == "Win32_Group")
                {
                    if (!seen_groups.Contains(member.GetAttribute("SID")))
                    {
                        collectMembers(member, true, seen_groups, found);
                    }
                }
                else if (!found.Any(f => f.GetAttribute("SID") == member.GetAttribute("SID")))
                {
                    found.Add(member);
                }
            }
        }
    }
}

namespace System.Security.Principal
{
    public class IdentityNotMappedException : SystemException
    {
        public IdentityNotMappedException(string message) : base(message) { }
    }

    public abstract class IdentityReference
    {
        public abstract string Value { get; }

        public abstract IdentityReference Translate(Type targetType);

        public override string ToString()
        {
            return Value;
        }
    }

    public class SecurityIdentifier : IdentityReference
    {
        private string sid;

        public SecurityIdentifier(string sddlForm)
        {
            // Any string is kept as given here. The real constructor throws ArgumentException for
            // text that is not a valid SID, and turns SDDL aliases such as "BA" into their full
            // "S-1-5-..." form.
            sid = sddlForm;
        }

        public override string Value
        {
            get { return sid; }
        }

        // "DOMAIN\Name", or the bare name of an account without a domain, such as Everyone.
        public override IdentityReference Translate(Type targetType)
        {
            // Any target type other than SecurityIdentifier yields an NTAccount here. The real
            // Translate throws ArgumentException for a type that is not an IdentityReference
            // subclass.
            if (targetType == typeof(SecurityIdentifier))
            {
                return this;
            }
            XmlElement account = System.DirectoryServices.LocalAccounts.bySid(sid);
            if (account == null)
            {
                throw new IdentityNotMappedException("Some or all identity references could not be translated: " + sid);
            }
            string domain = account.GetAttribute("Domain");
            return new NTAccount(domain == "" ? account.GetAttribute("Name") : domain + "\\" + account.GetAttribute("Name"));
        }
    }

    public class NTAccount : IdentityReference
    {
        private string name;

        // As on Windows, a missing or empty name is refused at once.
        public NTAccount(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            if (name.Length == 0)
            {
                throw new ArgumentException("Argument cannot be empty.", "name");
            }
            this.name = name;
        }

        public override string Value
        {
            get { return name; }
        }

        public override IdentityReference Translate(Type targetType)
        {
            if (targetType == typeof(NTAccount))
            {
                return this;
            }
            XmlElement account = System.DirectoryServices.LocalAccounts.byName(name);
            if (account == null)
            {
                throw new IdentityNotMappedException("Some or all identity references could not be translated: " + name);
            }
            return new SecurityIdentifier(account.GetAttribute("SID"));
        }
    }
}
