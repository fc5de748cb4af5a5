/*
 * Decides whether the local user counts as registered on this machine and launches the companion
 * manager executable. CheckUserRegistration reads the user-data XML file into a UserDatabase,
 * takes the current user's GUID and email, and then tries three machine-identity checks in turn.
 * Each check decrypts a stored authentication code with a machine identifier as the key and
 * compares it with that identifier joined to the email. The static UserGUID and UserEmail fields
 * are filled along the way and are shared by every instance, so the checks depend on
 * CheckUserRegistration setting UserGUID first. Profile-based checks and the user email lookup are
 * delegated to UserProfileHandler.
 */
using log4net;
using log4net.Appender;
using System;
using ElreRia;
using System.IO;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Windows;
using System.Diagnostics;
using ProdLib_Common;
using System.Data;
using Array = System.Array;
using System.Reflection;

namespace SolriTia.UserManager
{
    public class ClientLogInController
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Static, so values written by one instance's CheckUserRegistration are visible to all
        /// instances and to other callers; it stays empty until a registration check gets far
        /// enough to set it.
        /// </summary>
        public static string UserGUID = "";
        public static string UserEmail = "";
        public const string SOLRITIA_MANAGER_DEV_PATH = @"C:\Program Files\SolriTia\SolriTia\SolriTia.Application\SolriTia Manager.exe";

        public void LogIn()
        {
        }

    
        public bool checkUserProfile()
        {
            return UserProfileHandler.checkCurrentUserProfile();
        }

        /// <summary>
        /// Returns false at the first missing piece: no data file, no CurrentUser row, an empty
        /// GUID, or no Users row for that GUID. Only after all of these succeed does it try the
        /// machine checks.
        /// </summary>
        public bool CheckUserRegistration()
        {
            CommonHelpers.WriteLogLine("SolriTia.UserManager.ClientLogInController: CheckUserRegistration start");
            string userDataFilePath = Helpers.GetUserDataFilePath();

            // A missing file is treated as "not registered" rather than an error, so first runs
            // return false quietly.
            if (!File.Exists(userDataFilePath))
            {
                //userdata file not found
                return false;
            }

            CommonHelpers.WriteLogLine("SolriTia.UserManager.ClientLogInController: UserData datasetfile: " + userDataFilePath);

            UserDatabase userdatabase = new UserDatabase();
            // The schema is inferred from the file's contents rather than taken from a separate
            // schema.
            userdatabase.SafeReadXml(userDataFilePath, ReadXmlExtension.Mode.InferSchema);

            CommonHelpers.WriteLogLine("SolriTia.UserManager.ClientLogInController: UserData datasetfile was opened succesfully");

            if (userdatabase.CurrentUser.Count() == 0)
            {
                //user is not registered
                return false;
            }


            CommonHelpers.WriteLogLine("SolriTia.UserManager.ClientLogInController: Get current user");
            // Only the first CurrentUser row is used; any further rows are ignored.
            UserDatabase.CurrentUserRow current_user = userdatabase.CurrentUser[0];
            if (current_user.UserGUID == "")
            {
                return false;
            }

            CommonHelpers.WriteLogLine("SolriTia.UserManager.ClientLogInController: Get UserGUID");
            // Must be assigned before the check methods run, because their row filters compare
            // against this static field rather than a parameter.
            UserGUID = current_user.UserGUID;

            CommonHelpers.WriteLogLine("SolriTia.UserManager.ClientLogInController: Get user row and email");
            // A null result means the GUID has no matching Users row, which is treated as
            // unregistered.
            UserDatabase.UsersRow user_row = userdatabase.Users.FindByGUID(UserGUID);

            if (user_row == null)
            {
                return false;
            }

            string email = user_row.Email;
            UserEmail = email;

            CommonHelpers.WriteLogLine("SolriTia.UserManager.ClientLogInController: Get HostID");

            // The checks run left to right and stop at the first success, so the MAC check only
            // runs when both host-id checks fail. For example, with host id "abc" and email "a@b",
            // the stored code must decrypt to "abc|a@b".
            if (checkHostIDAuthentication(userdatabase, email) || checkHostIDAuthentication2(userdatabase, email) || checkMACAuthentication(userdatabase, email))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same steps as the host-id checks, but identifies the machine by MAC address, so a row is
        /// found only if its HostID holds that MAC string.
        /// </summary>
        private bool checkMACAuthentication(UserDatabase userdatabase, string email)
        {
            string hostid = NetworkAdapter.GetMacAddress();
            string value = hostid + "|" + email;

            CommonHelpers.WriteLogLine("SolriTia.UserManager.ClientLogInController: Get authenticationrequests");
            // Rows must match both the current user's GUID and this machine's identifier; when
            // several match, only the first is decrypted.
            var authenticationRequests = userdatabase.AuthenticationRequests.Cast<UserDatabase.AuthenticationRequestsRow>().Where(row => row.UserGUID == UserGUID && row.HostID == hostid);

            if (authenticationRequests.Count() == 0)
            {
                return false;
            }

            UserDatabase.AuthenticationRequestsRow authRow = authenticationRequests.First();

            CommonHelpers.WriteLogLine("SolriTia.UserManager.ClientLogInController: Get authentication key");
            string authKey = authRow.AuthenticationCode;

            CommonHelpers.WriteLogLine("SolriTia.UserManager.ClientLogInController: CheckUserRegistration end before return values");

            // The machine identifier is both the decryption key and the first half of the expected
            // plain text, so a code copied from another machine does not match here.
            string decrypted_authKey = new Crypting(hostid).Decrypt(authKey);

            if (value == decrypted_authKey)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Identifies the machine through NetworkAdapter.GetHostID and accepts the first matching
        /// authentication row whose decrypted code equals "hostid|email".
        /// </summary>
        private bool checkHostIDAuthentication(UserDatabase userdatabase, string email)
        {
            string hostid = NetworkAdapter.GetHostID();
            string value = hostid + "|" + email;

            CommonHelpers.WriteLogLine("SolriTia.UserManager.ClientLogInController: Get authenticationrequests");
            var authenticationRequests = userdatabase.AuthenticationRequests.Cast<UserDatabase.AuthenticationRequestsRow>().Where(row => row.UserGUID == UserGUID && row.HostID == hostid);

            if (authenticationRequests.Count() == 0)
            {
                return false;
            }

            UserDatabase.AuthenticationRequestsRow authRow = authenticationRequests.First();

            CommonHelpers.WriteLogLine("SolriTia.UserManager.ClientLogInController: Get authentication key");
            string authKey = authRow.AuthenticationCode;

            CommonHelpers.WriteLogLine("SolriTia.UserManager.ClientLogInController: CheckUserRegistration end before return values");

            string decrypted_authKey = new Crypting(hostid).Decrypt(authKey);

            if (value == decrypted_authKey)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Differs from checkHostIDAuthentication only in which NetworkAdapter call supplies the
        /// host id, so a row stored under the other form of the id can still match.
        /// </summary>
        private bool checkHostIDAuthentication2(UserDatabase userdatabase, string email)
        {
            string hostid = NetworkAdapter.GetHostID_Without_ToLower();
            string value = hostid + "|" + email;

            CommonHelpers.WriteLogLine("SolriTia.UserManager.ClientLogInController: Get authenticationrequests");
            var authenticationRequests = userdatabase.AuthenticationRequests.Cast<UserDatabase.AuthenticationRequestsRow>().Where(row => row.UserGUID == UserGUID && row.HostID == hostid);

            if (authenticationRequests.Count() == 0)
            {
                return false;
            }

            UserDatabase.AuthenticationRequestsRow authRow = authenticationRequests.First();

            CommonHelpers.WriteLogLine("SolriTia.UserManager.ClientLogInController: Get authentication key");
            string authKey = authRow.AuthenticationCode;

            CommonHelpers.WriteLogLine("SolriTia.UserManager.ClientLogInController: CheckUserRegistration end before return values");

            string decrypted_authKey = new Crypting(hostid).Decrypt(authKey);

            if (value == decrypted_authKey)
            {
                return true;
            }

            return false;
        }


        public static string AssemblyDirectory
        {
            get
            {
                // CodeBase is a URI, so it is turned into a local file path before the directory
                // is taken.
                return Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            }
        }

        /// <summary>
        /// Returns the registration result only when the executable exists. Otherwise it shows an
        /// error box and returns false without starting anything.
        /// </summary>
        public bool OpenLibraryManager()
        {
            // The manager is expected in a SolriTia.Application folder next to this assembly.
            string LibraryManagerPath = FileHelpers.PathCombine(AssemblyDirectory, @"SolriTia.Application\SolriTia Manager.exe");
            /* One way to start a process */
            if (File.Exists(LibraryManagerPath))
            {
                Process process = new Process();

                // Configure the process using the StartInfo properties.        
                ProcessStartInfo processStartInfo = new ProcessStartInfo();
                processStartInfo.FileName = LibraryManagerPath;
                processStartInfo.WorkingDirectory = Path.GetDirectoryName(LibraryManagerPath);
                process.StartInfo = processStartInfo;
                // Start does not wait for the manager to exit, so the registration check below
                // reads the data file as it is at launch time.
                process.Start();

                return CheckUserRegistration();
            }
            else
            {
                MessageBox.Show("Could not find " + LibraryManagerPath, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return false;
                
        }

        /// <summary>
        /// Like checkUserProfile and AreCredentialsInSecureStore, this returns the same
        /// UserProfileHandler profile check.
        /// </summary>
        public bool CheckIfUserHasLoggedIn()
        {
            return UserProfileHandler.checkCurrentUserProfile();
        }

        public bool AreCredentialsInSecureStore()
        {
            return UserProfileHandler.checkCurrentUserProfile();
        }

        public static string GetUserEmail()
        {
            if (UserProfileHandler.checkCurrentUserProfile())
            {
                var result = UserProfileHandler.readUserProfileFile();
                // The null-conditional covers both a missing profile and a missing username.
                // Either case falls through to the fixed address below.
                if(result.profile?.username != null)
                    return result.profile.username;
            }

            // Returned whenever no profile exists or the profile has no username, so callers
            // always receive a non-null string.
            return "anonymous@auth.example";
        }
    }
}
