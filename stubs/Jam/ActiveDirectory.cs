// Stand-in for the maker's Jam.ActiveDirectory: the mail addresses of the current domain's directory, read with
// System.DirectoryServices. A DirectoryEntry with no path is the domain; under Mono it is the LDAP server at
// localhost:389 (stubs/ldap: slapd on 127.0.0.1) and the naming context its rootDSE names.
using System.Collections.ObjectModel;
using System.DirectoryServices;

namespace Jam.ActiveDirectory
{
    public static class ADUtils
    {
        /// <summary>
        /// The mail addresses of all directory entries that have one.
        /// </summary>
        public static Collection<string> AllMailboxes
        {
            get
            {
                var mailboxes = new Collection<string>();
                using (var searcher = new DirectorySearcher(new DirectoryEntry(), "(mail=*)", new[] { "mail" }))
                {
                    foreach (SearchResult result in searcher.FindAll())
                    {
                        foreach (string mail in result.Properties["mail"])
                        {
                            mailboxes.Add(mail);
                        }
                    }
                }
                return mailboxes;
            }
        }
    }
}
