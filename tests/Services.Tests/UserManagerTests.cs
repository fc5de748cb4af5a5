/*
 * Tests ClientLogInController and UserManagerHelpers against files in the user's local folder.
 * profile.json and Settings.xml are written through WithUserFile, which restores the user's own
 * copy afterwards. The profile test covers a complete profile, an empty username, an empty object
 * and no file at all. The proxy test writes a UserSettings dataset with the proxy turned on and
 * then off.
 */
using System.IO;
using ElreRia;
using SolriTia.UserManager;
using Xunit;

namespace Services.Tests
{
    /// <summary>
    /// These use the user's own folder (Helpers.GetUserLocalFolderPath) and put back what was there.
    /// </summary>
    public class UserManagerTests
    {
        /// <summary>
        /// A null content removes the file for the test. The finally block puts back the saved
        /// text, or deletes the file if none existed before, even when the test throws.
        /// </summary>
        static void WithUserFile(string name, string content, System.Action test)
        {
            string path = Path.Combine(Helpers.GetUserLocalFolderPath(), name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The prior text is read before anything is written, so a null here means the user had
            // no such file.
            string saved = File.Exists(path) ? File.ReadAllText(path) : null;
            try
            {
                if (content == null)
                    File.Delete(path);
                else
                    File.WriteAllText(path, content);
                test();
            }
            finally
            {
                if (saved == null)
                    File.Delete(path);
                else
                    File.WriteAllText(path, saved);
            }
        }

        [Fact]
        public void CheckUserProfileNeedsAProfileWithIdAndUsername()
        {
            WithUserFile("profile.json", "{\"profile\":{\"id\":\"u-1\",\"username\":\"someone@example.com\"}}", () =>
            {
                Assert.True(new ClientLogInController().checkUserProfile());
                Assert.Equal("u-1", UserManagerHelpers.GetCurrentUser());
                Assert.Equal("someone@example.com", ClientLogInController.GetUserEmail());
            });
            // An empty username makes the profile invalid even though an id is present.
            WithUserFile("profile.json", "{\"profile\":{\"id\":\"u-1\",\"username\":\"\"}}", () =>
                Assert.False(new ClientLogInController().checkUserProfile()));
            WithUserFile("profile.json", "{}", () =>
                Assert.False(new ClientLogInController().checkUserProfile()));
            WithUserFile("profile.json", null, () =>
            {
                Assert.False(new ClientLogInController().checkUserProfile());
                // With no profile file, the current user counts as the default one.
                Assert.True(UserManagerHelpers.IsDefaultUser());
            });
        }

        static string Settings(bool useProxy)
        {
            var settings = new UserSettings();
            // useProxy fills the third column, and every other value, including the proxy address
            // and the credentials, is the same in both settings.
            settings.Singles.AddSinglesRow(true, true, useProxy, "http://127.0.0.1:3128", "proxyuser", "secret", true, true, true, true, false, "", "en");
            var writer = new StringWriter();
            settings.WriteXml(writer);
            return writer.ToString();
        }

        [Fact]
        public void GetWebProxyFromSettingsReadsSettingsXml()
        {
            WithUserFile("Settings.xml", Settings(true), () =>
            {
                var proxy = UserManagerHelpers.GetWebProxyFromSettings();
                // Uri adds a trailing slash to an address without a path, so the expected string
                // ends in a slash.
                Assert.Equal("http://127.0.0.1:3128/", proxy.Address.ToString());
                Assert.Equal("proxyuser", ((System.Net.NetworkCredential)proxy.Credentials).UserName);
            });
            // With the proxy turned off, no proxy is returned, even though an address and a user
            // are still stored.
            WithUserFile("Settings.xml", Settings(false), () => Assert.Null(UserManagerHelpers.GetWebProxyFromSettings()));
        }
    }
}
