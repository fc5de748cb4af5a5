using System;
using System.IO;
using System.Net;

namespace ProdLib_Common
{
    /// <summary>
    /// Fetches files over HTTP, telling the server the program version in the User-Agent.
    /// </summary>
    public class FileDownloader
    {
        /// <summary>
        /// Raised after each block received, so a waiting caller can keep its window alive.
        /// </summary>
        public class FileDownloadStatusEventArgs : EventArgs
        {
        }

        public delegate void OnFileDownloadStatusEventHandler(object sender, FileDownloadStatusEventArgs e);

        public event OnFileDownloadStatusEventHandler OnFileDownloadStatusChanged;

        private readonly string _version;

        public FileDownloader(string version)
        {
            _version = version;
        }

        /// <summary>
        /// Downloads url to localPath through tempPath (or localPath + ".download" when it is
        /// empty), so a failed download leaves an existing file as it was. With
        /// storeVersionOnServer the server is told, with the user's GUID, which version this user
        /// now has. A progressBar that is a FormHackWrapperInterface shows the progress and can
        /// cancel. Returns false on any failure.
        /// </summary>
        public bool DownloadFile(string url, string localPath, bool storeVersionOnServer, string userguid = "", object progressBar = null, string tempPath = "")
        {
            if (storeVersionOnServer)
            {
                url += (url.Contains("?") ? "&" : "?") + "storeversion=true&userguid=" + Uri.EscapeDataString(userguid ?? "");
            }
            string downloadPath = string.IsNullOrEmpty(tempPath) ? localPath + ".download" : tempPath;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(downloadPath)));
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(localPath)));
                if (!Download(url, downloadPath, progressBar as FormHackWrapperInterface))
                {
                    File.Delete(downloadPath);
                    return false;
                }
                if (File.Exists(localPath))
                {
                    File.Delete(localPath);
                }
                File.Move(downloadPath, localPath);
                return true;
            }
            catch (Exception ex)
            {
                CommonHelpers.WriteLogLine("FileDownloader: " + url + ": " + ex.Message);
                try { File.Delete(downloadPath); } catch (Exception) { }
                return false;
            }
        }

        /// <summary>
        /// Downloads url straight into localPath. Returns false on any failure.
        /// </summary>
        public bool DownloadFileDirectly(string url, string localPath)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(localPath)));
                return Download(url, localPath, null);
            }
            catch (Exception ex)
            {
                CommonHelpers.WriteLogLine("FileDownloader: " + url + ": " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The body of the reply as text, or "" on any failure.
        /// </summary>
        public static string DownloadFileContentAsString(string url)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    return client.DownloadString(url);
                }
            }
            catch (Exception ex)
            {
                CommonHelpers.WriteLogLine("FileDownloader: " + url + ": " + ex.Message);
                return "";
            }
        }

        private bool Download(string url, string path, FormHackWrapperInterface progress)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.UserAgent = "ProdLib/" + _version;
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (Stream input = response.GetResponseStream())
            using (FileStream output = File.Create(path))
            {
                byte[] buffer = new byte[81920];
                long total = response.ContentLength;
                long done = 0;
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                    done += read;
                    OnFileDownloadStatusChanged?.Invoke(this, new FileDownloadStatusEventArgs());
                    if (progress != null)
                    {
                        progress.tick(done, total, true, true);
                        if (progress.cancelled)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }
    }
}
