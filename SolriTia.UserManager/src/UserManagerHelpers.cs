/*
 * Works out the current user's id from a profile.json file in the user's local folder, and builds
 * a WebProxy from the user settings dataset. GetCurrentUser first runs checkCurrentUserProfile,
 * which needs a non-empty id and username. It then reads the file again through
 * readUserProfileFile, and falls back to DEFAULT_USER_GUID if either step fails. IsDefaultUser
 * reuses that result.
 */
using ElreRia;
using ProdLib_Common;
using System.IO;
using System.Linq;
using System.Net;

namespace SolriTia.UserManager
{
    public class UserManagerHelpers
    {
        private static readonly log4net.ILog _log =
        log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        public static string DEFAULT_USER_GUID = "640199be39d5a8feaac417ec";

        public static WebProxy GetWebProxyFromSettings()
        {
            string DataSetFilePath = Helpers.GetUserSettingsDatasetPath();

            UserSettings dataSet = new UserSettings();
            dataSet.SafeReadXml(DataSetFilePath, ReadXmlExtension.Mode.CreateIfNotExist);

            // Singles[0] is read below, so an empty table gets one default row first. In this
            // method that row is only added in memory.
            if (dataSet.Singles.Count() == 0)
            {
                var row = dataSet.Singles.AddSinglesRow(
                    true
                    , true
                    , false
                    , ""
                    , ""
                    , ""
                    , true
                    , true
                    , true
                    , true
                    , false
                    , Helpers.GetArchiCADSolriTiaFolderPath()
                    , ""
                    );
            }

            bool useProxy = false;
            // A null UseProxy counts as false, so no proxy is built.
            if (!dataSet.Singles[0].IsUseProxyNull())
            {
                useProxy = dataSet.Singles[0].UseProxy;
            }

            WebProxy proxy = null;

            // When the proxy is off, null is returned, so callers must read null as "no proxy". A
            // null server, username or password becomes an empty string.
            if (useProxy == true)
            {
                string proxyServerAndPort = "";
                if (!dataSet.Singles[0].IsProxyServerAndPortNull())
                {
                    proxyServerAndPort = dataSet.Singles[0].ProxyServerAndPort;
                }

                string username = "";
                if (!dataSet.Singles[0].IsProxyUsernameNull())
                {
                    username = dataSet.Singles[0].ProxyUsername;
                }

                string password = "";
                if (!dataSet.Singles[0].IsProxyPasswordNull())
                {
                    password = dataSet.Singles[0].ProxyPassword;
                }

                proxy = new WebProxy(proxyServerAndPort);
                // Credentials are attached even when the username and password are empty.
                proxy.Credentials = new NetworkCredential(username, password);
            }

            return proxy;
        }

        public static string GetCurrentUser() { 

            // The file is read a second time without the id/username check, so the null check
            // below is the only guard on that second read.
            if (UserProfileHandler.checkCurrentUserProfile())
            {
                var profile = UserProfileHandler.readUserProfileFile();
                if (profile!= null) 
                    return profile.profile.id;
            }


            // This warning is logged on every fallback, and that includes each IsDefaultUser call.
            _log.Warn("User profile not found, using default user.");
            return DEFAULT_USER_GUID;
        }

        public static bool IsDefaultUser()
        {
            // Also true when the profile itself holds the default id.
            return GetCurrentUser() == DEFAULT_USER_GUID;
        }
    }




    class UserProfileHandler
    {
        public static bool checkCurrentUserProfile()
        {
            if (File.Exists(System.IO.Path.Combine(Helpers.GetUserLocalFolderPath(), "profile.json")))
            {
                var profile = JsonHelpers.Deserialize<UserProfile>(File.ReadAllText(System.IO.Path.Combine(Helpers.GetUserLocalFolderPath(), "profile.json")));
                // The credentials field is not checked.
                if (profile != null && profile.profile != null && !string.IsNullOrEmpty(profile.profile.id) && !string.IsNullOrEmpty(profile.profile.username))
                { 
                    return true;
                }
            }
            return false;
        }

        public static UserProfile readUserProfileFile()
        {            
            // Returns null only when the file is missing. The parsed content is returned without
            // validation.
            if (File.Exists(System.IO.Path.Combine(Helpers.GetUserLocalFolderPath(), "profile.json")))
            {
                return JsonHelpers.Deserialize<UserProfile>(File.ReadAllText(System.IO.Path.Combine(Helpers.GetUserLocalFolderPath(), "profile.json")));
            }
            return null;
        }

        
        /// <summary>
        /// Mirrors the nested "profile" object read from profile.json.
        /// </summary>
        public class UserProfile
        {
            
            public Profile profile { get; set; }
            public class Profile
            {
                public string id { get; set; }
                public string username { get; set; }
                public string credentials { get; set; }
            }
        }
    }
}
