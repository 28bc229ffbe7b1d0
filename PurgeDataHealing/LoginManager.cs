using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Web.Services.Protocols;
using Autodesk.Connectivity.WebServices;
using Autodesk.Connectivity.WebServicesTools;


namespace PurgeDataHealing
{
    /// <summary>
    /// Signs in only after the server name resolves, the server answers Discover, and it reports an
    /// accepted product and service-pack version. The user must then hold the Administrator role.
    /// </summary>
    public class LoginManager
    {  
        /// <summary>
        /// Result enum for login.
        /// </summary>
        public enum LoginResult : int
        {
            Success = 0,
            InvalidServer = 1,
            InvalidVault = 2,
            InvalidCredential = 3,
            IncompatibleServer = 4,
            InCompatibleServicePack = 5,
            NotAdministrator = 6,
            Unknown = 7,
        }

        /// <summary>
        /// Login. 
        /// </summary>
        /// <param name="serverName">server name</param>
        /// <param name="vaultName">vault name</param>
        /// <param name="username">user name</param>
        /// <param name="password">password</param>
        /// <param name="serviceManager">the service manager</param>
        /// <returns>login result</returns>
        public LoginResult Login(string serverName, string vaultName, string username, string password, out WebServiceManager serviceManager)
        {
            // serviceManager stays null unless the credentials were accepted. It is non-null for
            // Success and also for NotAdministrator.
            serviceManager = null;

            ServerAvailability serverAvailability = testServerConnectivityAndCompatibility(serverName);
            if (!(serverAvailability == ServerAvailability.Available))
            {
                // Any unexpected availability value is reported as InvalidServer.
                switch (serverAvailability)
                {
                    case ServerAvailability.Incompatible:

                        return LoginResult.IncompatibleServer;
                    case ServerAvailability.NotAvailable:
                        return LoginResult.InvalidServer;
                    case ServerAvailability.NoServicePack:
                        return LoginResult.InCompatibleServicePack;
                    default:
                        return LoginResult.InvalidServer;
                }
            }
            try
            {    //perform the login:
                UserPasswordCredentials auth = new UserPasswordCredentials(serverName, vaultName, username, password, true);
                serviceManager = new WebServiceManager(auth);
            }
            catch (Exception ex)
            {
                // Only a SoapException carries a code. Any other exception yields an empty code
                // and maps to Unknown.
                string errCode = GetErrorCode(ex);
                if (!string.IsNullOrEmpty(errCode))
                {
                    switch (errCode)
                    {
                        // INCORRECT_USERNAME_PASSWORD:
                        case "301":
                        case "302":
                        case "304":                        
                        // ACCESS_DENIED:
                        case "154":
                            return LoginResult.InvalidCredential;
                        // VAULT_DOES_NOT_EXIST
                        case "133":
                            return LoginResult.InvalidVault;
                        default:
                            return LoginResult.Unknown;
                    }
                }
                return LoginResult.Unknown;
            }

            // Checked after sign-in because the roles are read through the authenticated session
            // just created.
            if (!userIsAdministrator(serviceManager))
            {
                return LoginResult.NotAdministrator;
            }

            return LoginResult.Success;
        }

        /// <summary>
        /// Check whether the user is Administrator.
        /// </summary>
        /// <param name="serviceManager">the service manager</param>
        private bool userIsAdministrator(WebServiceManager serviceManager)
        {
            try
            {
                AdminService adminService = serviceManager.AdminService;
                long userId = serviceManager.SecurityService.SecurityHeader.UserId;
                Permission permissions = adminService.GetPermissionsByUserId(userId);
                // isNotAdmin starts true and is cleared when a role named Administrator is found,
                // compared case-insensitively. The negated return is therefore true only when such
                // a role exists. Any service failure counts as not administrator.
                bool isNotAdmin = true;
                // Get the user roles
                Role[] roles = adminService.GetRolesByUserId(userId);
                foreach (Role role in roles)
                {               
                    // Check whether the user is Administrator.
                    if (String.Compare(role.Name, "Administrator", true) == 0)
                    {
                        isNotAdmin = false;
                    }
                }

                // If the user is not Administrator, the login will fail.
                return !isNotAdmin;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Test the connectivity and compatibility of server.
        /// </summary>
        /// <param name="serverName">server name</param>
        private ServerAvailability testServerConnectivityAndCompatibility(string serverName)
        {
            // first attempt to quickly see if the server exists:
            if (!doesServerExist(serverName))
            {
                return ServerAvailability.NotAvailable;
            }

            // Test if the server is compatible with the client (proper version):
            try
            {
                // Anonymous credentials let the version check run before any password is sent.
                AnonymousCredentials noAuth = new AnonymousCredentials(serverName);
                using (WebServiceManager vaultService = new WebServiceManager(noAuth))
                {
                    //try a discover to test server availability
                    try
                    {
                        vaultService.KnowledgeVaultService.Discover();
                    }
                    catch (Exception)
                    {
                        return ServerAvailability.NotAvailable;
                    }
                                    
                    try
                    {
                        // try to get version info from server:
                        Product[] supportedProducts = vaultService.InformationService.GetSystemProducts();
                        bool productIsCompatible = false;
                        bool serviceIsCompatible = false;
                        // Each resource holds a semicolon-separated list of accepted versions.
                        string[] acceptedProductVersions = AppResources.ADMS_Version.Split(';');
                        string[] acceptedSPVersions = AppResources.ADMS_ServicePack_Version.Split(';');
                        foreach (var product in supportedProducts)
                        {
                            // Example: ProductVersion "18.2.0" gives product version "18" and
                            // service-pack version "18.2", and each is looked up in its own list.
                            // The two flags accumulate across products, so different products may
                            // satisfy them. A version without a dot throws on the index, and the
                            // catch reports NotAvailable.
                            var currentProductVersionInfo = product.ProductVersion.Trim().Split('.');

                            // check ADMS version itself
                            string currentProductVersion = currentProductVersionInfo[0];
                            if (acceptedProductVersions.Contains(currentProductVersion))
                            {
                                productIsCompatible = true;
                            }
                            // check ADMS Service Pack version
                            // concatenate Major and Minor version of SP to compare with
                            string currentSPVersion = string.Format("{0}.{1}", currentProductVersionInfo[0], currentProductVersionInfo[1]);
                            if (acceptedSPVersions.Contains(currentSPVersion))
                            {
                                serviceIsCompatible = true;
                            }
                            // a match of both ADMS and SP version allows to break and indicate compatibility
                            if (productIsCompatible == true && serviceIsCompatible == true)
                            {
                                break;
                            }
                        }
                        // no compatible ADMS configuration found on server
                        if (!productIsCompatible)
                        {
                            // The product check comes first, so a server failing both checks
                            // reports Incompatible. With no products returned, both flags stay
                            // false.
                            return ServerAvailability.Incompatible;
                        }
                        // info about ADMS found but SP not in accepted range on server side
                        if (!serviceIsCompatible)
                        {
                            return ServerAvailability.NoServicePack;
                        }
                    }
                    catch (Exception)
                    {
                        return ServerAvailability.NotAvailable;
                    }
                }
            }
            catch (Exception)
            {
                // No anonymous session could be opened, so the server was not checked.
                return ServerAvailability.NotAvailable;
            }

            return ServerAvailability.Available;
        }

        /// <summary>
        /// Check sever with the server name.
        /// </summary>
        /// <param name="inServerName">server name</param>
        /// <returns>whether server is correct</returns>
        private bool doesServerExist(string inServerName)
        {
            // make sure it's parsable as a URL:
            bool foundServer = false;
            // Lowercased first, so the scheme test is case-insensitive; only the host part is kept
            // afterwards.
            string lowServerName = inServerName.ToLower();
            try
            {
                const string kHttp = "http://";
                const string kHttps = "https://";
                if (!lowServerName.StartsWith(kHttp) && !lowServerName.StartsWith(kHttps))
                {
                    // Example: "server:8080" splits into two parts and yields host "server". A port that
                    // is not a number, like a malformed URL, throws, and the name counts as no server.
                    // Any other part count, such as a bare "server", is passed whole as the host.
                    string[] split = lowServerName.Split(':');             
                
                    // we are missing the protocol so we will add it.
                    if (split.Length == 2)
                    {
                        // in this case, the prefix generates something like "http://server:port", and then we
                        // break out and just use the server name and skip the rest of the URL:
                        lowServerName = new UriBuilder(kHttp,
                            split[0],
                            Convert.ToInt32(split[1])).Host;
                    }
                    else
                    {
                        lowServerName = new UriBuilder(kHttp, lowServerName).Host;
                    }
                }
                else
                {
                    // else just get the server name:
                    Uri serverUri = new Uri(lowServerName);
                    lowServerName = serverUri.Host;
                }

                // First, try to see if it's a fully qualified DNS name, DNS alias or NetBIOS name:
                System.Net.Dns.GetHostEntry(lowServerName);  // this will throw if it can't resolve server.
                // Any successful name resolution counts as existing; no port or service is
                // contacted here.
                foundServer = true;
            }
            catch (SocketException ex)
            {
                // now try the case where we have an IP address, but it's not resolvable right away:
                IPAddress ipAddr;
                // An IP literal that DNS cannot resolve still counts. Every other failure leaves
                // the result false.
                if (ex.SocketErrorCode == SocketError.HostNotFound &&
                    IPAddress.TryParse(lowServerName, out ipAddr))
                {
                    foundServer = true;
                }
            }
            catch
            {
            }
            return (foundServer);
        }

        /// <summary>
        /// Get error code from exception.
        /// </summary>
        private string GetErrorCode(Exception ex)
        {
            // Returns the sl:errorcode text from the SOAP detail, or Source when there is no
            // detail. The result is never null.
            string errorString = string.Empty;
            var soapException = ex as SoapException;
            if (soapException != null)
            {
                if (soapException.Detail != null)
                {
                    errorString = getXMLTagString("<sl:errorcode>", "</sl:errorcode>", soapException.Detail.InnerXml);
                }
                else
                {
                    errorString = soapException.Source;
                }
            }
            return errorString ?? string.Empty;
        }

        /// <summary>
        /// Get tag string from xml.
        /// </summary>
        /// <param name="starttag">start of tag(such as "<sl:Module>")</param>
        /// <param name="endtag">end of the tag(such as "</sl:Module>")</param>
        /// <param name="xmlstring">the xml string</param>
        private string getXMLTagString(string starttag, string endtag, string xmlstring)
        {
            string retStr = null;
            if (xmlstring != null)
            {
                int posStart = xmlstring.IndexOf(starttag);
                int posEnd = posStart > -1 ? xmlstring.IndexOf(endtag, posStart) : -1;
                if (posStart > -1 && posEnd > -1)
                {
                    // Example: "<sl:errorcode>301</sl:errorcode>" gives posStart 0, a tag length
                    // of 14 and posEnd 17, so Substring(14, 3) is "301". Returns null when the
                    // input is null or either tag is missing.
                    retStr = xmlstring.Substring(posStart + starttag.Length, posEnd - starttag.Length - posStart);
                }
            }
            return retStr;
        }

        /// <summary>
        /// Get support products from Informational Service.
        /// </summary>
        /// <param name="infoSvc">information service</param>
        public static ServerProducts GetSupportProducts(InformationService infoSvc)
        {
            // Only the product names "Vault" and "VaultPro" set a flag; other names are ignored.
            // The product list is fetched again on every call.
            Product[] products = infoSvc.GetSystemProducts();
            ServerProducts serverProducts = new ServerProducts();

            foreach (Product p in products)
            {
                switch (p.ProductName)
                {
                    // if found Vault base, set true
                    case "Vault":
                        serverProducts.SupportBase = true;
                        break;
                    // if found Vault Workgroup, set true
                    case "VaultPro":
                        serverProducts.SupportWorkgroup = true;
                        break;
                }
            }
            
            return serverProducts;
        }

        private enum ServerAvailability
        {
            Available = 0,
            NotAvailable = 1,
            Incompatible = 2,
            NoServicePack = 3,
        }
    }
}
