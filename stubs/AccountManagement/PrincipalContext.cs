// Stand-in for System.DirectoryServices.AccountManagement, which Mono does not ship: a domain
// controller reduced to the accounts in directory.txt beside this assembly (domain, user name,
// password, one account a line). Only the members that AXFacade calls are here.
using System;
using System.IO;
using System.Linq;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Domain
    }

    public class PrincipalServerDownException : Exception
    {
        public PrincipalServerDownException(string message) : base(message)
        {
        }
    }

    public class PrincipalContext : IDisposable
    {
        private readonly string[][] _accounts;

        /// <summary>
        /// A domain that the directory does not name is unreachable, as a domain controller that
        /// cannot be contacted.
        /// </summary>
        public PrincipalContext(ContextType contextType, string name)
        {
            var directory = Path.Combine(Path.GetDirectoryName(typeof(PrincipalContext).Assembly.Location), "directory.txt");
            _accounts = File.ReadAllLines(directory)
                .Where(line => !line.StartsWith("#"))
                .Select(line => line.Split(','))
                .Where(account => account.Length == 3 && string.Equals(account[0], name, StringComparison.OrdinalIgnoreCase))
                .ToArray();
            if (_accounts.Length == 0)
                throw new PrincipalServerDownException("The server could not be contacted.");
        }

        public bool ValidateCredentials(string userName, string password)
        {
            return _accounts.Any(account => string.Equals(account[1], userName, StringComparison.OrdinalIgnoreCase) && account[2] == password);
        }

        public void Dispose()
        {
        }
    }
}
