// Small working replacement for the Windows credential locker (Windows.Security.Credentials).
// Every PasswordVault shares one list, kept in memory: it is gone when the process ends.
// As in the locker, the finds and RetrieveAll give credentials without their passwords until
// RetrievePassword is called; Retrieve gives the password.
using System;
using System.Collections.Generic;

namespace Windows.Security.Credentials
{
    public sealed class PasswordCredential
    {
        public string Resource { get; }
        public string UserName { get; }
        public string Password { get; private set; }

        public PasswordCredential(string resource, string userName, string password)
        {
            Resource = resource;
            UserName = userName;
            Password = password;
        }

        public void RetrievePassword()
        {
            Password = new PasswordVault().Retrieve(Resource, UserName).Password;
        }
    }

    public sealed class PasswordVault
    {
        private static readonly List<PasswordCredential> Credentials = new List<PasswordCredential>();

        public void Add(PasswordCredential credential)
        {
            if (string.IsNullOrEmpty(credential.Resource) || string.IsNullOrEmpty(credential.UserName) || string.IsNullOrEmpty(credential.Password))
            {
                throw new ArgumentException("The resource, user name and password must not be empty.");
            }
            Credentials.RemoveAll(Matching(credential.Resource, credential.UserName));
            Credentials.Add(credential);
        }

        public PasswordCredential Retrieve(string resource, string userName)
        {
            // A credential that is not found throws KeyNotFoundException in this stub, while the
            // Windows locker throws an exception carrying the element-not-found HRESULT, so code
            // that catches by exception type sees a different exception here.
            return Credentials.Find(Matching(resource, userName))
                ?? throw new KeyNotFoundException("The credential was not found.");
        }

        public IReadOnlyList<PasswordCredential> FindAllByResource(string resource)
        {
            return FindAll(c => c.Resource == resource);
        }

        public IReadOnlyList<PasswordCredential> FindAllByUserName(string userName)
        {
            return FindAll(c => c.UserName == userName);
        }

        public IReadOnlyList<PasswordCredential> RetrieveAll()
        {
            return Credentials.ConvertAll(WithoutPassword);
        }

        public void Remove(PasswordCredential credential)
        {
            if (Credentials.RemoveAll(Matching(credential.Resource, credential.UserName)) == 0)
            {
                throw new KeyNotFoundException("The credential was not found.");
            }
        }

        private static Predicate<PasswordCredential> Matching(string resource, string userName)
        {
            return c => c.Resource == resource && c.UserName == userName;
        }

        private static IReadOnlyList<PasswordCredential> FindAll(Predicate<PasswordCredential> match)
        {
            var found = Credentials.FindAll(match);
            if (found.Count == 0)
            {
                throw new KeyNotFoundException("No credential was found.");
            }
            return found.ConvertAll(WithoutPassword);
        }

        private static PasswordCredential WithoutPassword(PasswordCredential credential)
        {
            return new PasswordCredential(credential.Resource, credential.UserName, string.Empty);
        }
    }
}
