// STAND-IN: sign-in and service manager of the vault web services replacement (namespace
// Autodesk.Connectivity.WebServicesTools), serving the store that VaultStore.cs describes.
using System;
using System.IO;
using System.Linq;
using Autodesk.Connectivity.WebServices;

namespace Autodesk.Connectivity.WebServicesTools
{
    public class UserPasswordCredentials
    {
        public UserPasswordCredentials(string serverName, string vaultName, string userName, string password, bool readOnly)
        {
            ServerName = serverName;
            VaultName = vaultName;
            UserName = userName;
            Password = password;
        }

        public string ServerName { get; private set; }
        public string VaultName { get; private set; }
        public string UserName { get; private set; }
        public string Password { get; private set; }
    }

    public class AnonymousCredentials
    {
        public AnonymousCredentials(string serverName)
        {
            ServerName = serverName;
        }

        public string ServerName { get; private set; }
    }

    public class WebServiceManager : IDisposable
    {
        /// <summary>
        /// Signs in: an unknown vault fails with error code 133, a wrong user or password with 301.
        /// </summary>
        public WebServiceManager(UserPasswordCredentials credentials)
        {
            string serverFolder = VaultStore.ServerFolder(credentials.ServerName);
            if (serverFolder == null)
                throw new System.Net.WebException("No vault server answers at " + credentials.ServerName + ".");
            string vaultFile = Path.Combine(serverFolder, credentials.VaultName + ".txt");
            if (!System.IO.File.Exists(vaultFile))
                throw VaultStore.Fault("133", "The vault " + credentials.VaultName + " does not exist.");
            VaultStore store = VaultStore.Load(vaultFile);
            int userIndex = store.Users.FindIndex(u => string.Equals(u[1], credentials.UserName, StringComparison.OrdinalIgnoreCase) && u[2] == credentials.Password);
            if (userIndex < 0)
                throw VaultStore.Fault("301", "Incorrect user name or password.");
            Init(serverFolder, store);
            SecurityService.SecurityHeader = new SecurityHeader { UserId = userIndex + 1 };
        }

        /// <summary>
        /// Anonymous access: only Discover and the system products answer.
        /// </summary>
        public WebServiceManager(AnonymousCredentials credentials)
        {
            Init(VaultStore.ServerFolder(credentials.ServerName), null);
        }

        private void Init(string serverFolder, VaultStore store)
        {
            DocumentService = new DocumentService { m_store = store };
            PropertyService = new PropertyService { m_store = store };
            ItemService = new ItemService { m_store = store };
            InformationService = new InformationService { m_store = store, m_serverFolder = serverFolder };
            AdminService = new AdminService { m_store = store };
            SecurityService = new SecurityService { m_store = store };
            KnowledgeVaultService = new KnowledgeVaultService { m_store = store, m_serverFolder = serverFolder };
        }

        public DocumentService DocumentService { get; private set; }
        public PropertyService PropertyService { get; private set; }
        public ItemService ItemService { get; private set; }
        public InformationService InformationService { get; private set; }
        public AdminService AdminService { get; private set; }
        public SecurityService SecurityService { get; private set; }
        public KnowledgeVaultService KnowledgeVaultService { get; private set; }

        /// <summary>
        /// Nothing happens here, while the vault's WebServiceManager signs out of the session it
        /// opened when it is disposed.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
