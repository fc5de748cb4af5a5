/*
 * Uploads locally stored usage logs to a web service and removes each log file once it has been
 * handled. Main chooses material logs when the first argument is exactly "materials", otherwise
 * general logs, and blocks until the async upload finishes. Each matching file is parsed into
 * LogData records, wrapped with the user and version, and posted as JSON. A file is deleted after
 * a successful post or after any exception while handling it. A file is kept for a later run after
 * a failed post or when it has no lines.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using SolriTia.LogRequestModels;
using ElreRia;
using System.IO;
using SolriTia.UserManager;
using ProdLib_Common;

namespace SolriTia.Statistics
{
    class Program
    {
        public static bool hasFinished = false;

        static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                wrapper(args[0]);
            }
            else
            {
                wrapper(null);
            }
        }

        private static void wrapper(string logtype)
        {
            try
            {
                // A missing argument passes null here, which compares false and selects general
                // logs; any exception, wrapped by Wait, is swallowed, so hasFinished may stay
                // false.
                UpploadLogs(logtype == "materials").Wait();
            }
            catch (Exception)
            {
                return;
            }
        }


        public static async Task UpploadLogs(bool materials)
        {
            LogData[] logs = new LogData[] { };
            string[] files = Directory.GetFiles(Helpers.GetLogFolder(), Helpers.GetLogFileNameBase(materials) + "*");

            foreach (string file in files)
            {
                if (File.Exists(file))
                {
                    try
                    {
                        string[] lines = File.ReadAllLines(file);
                        if (lines.Length > 0)
                        {
                            // Each line is split on ';' into at least five fields, with an
                            // optional sixth as Extra; a line with fewer fields or an unknown type
                            // name throws, which sends the file to the delete in the catch below.
                            logs = lines.Select(x => x.Split(';')).Select(x => new LogData()
                            {
                                GUID = x[0],
                                Extension = x[1],
                                StructType = x[2],
                                CadPlatform = x[3],
                                Type = (LogData.LogTypes) Enum.Parse(typeof(LogData.LogTypes), x[4]),
                                Extra = x.Length > 5 ? x[5] : null
                            }).ToArray();
                            
                            var userGUID = UserManagerHelpers.GetCurrentUser();
                            string version = SolriTiaVersion.GetVersionString();
                            string address = Helpers.GetWebAddress(Helpers.WebMethods.LOG_V2);
                            string json = JsonConvert.SerializeObject(new LogContainer() {Logs = logs, Version = version, UserGUID = userGUID});
                            
                            // The material and general logs go to different endpoint paths on the
                            // same base address.
                            if (await UploadLogsAsync(materials
                                ? address + "/api/logs_material_v2"
                                : address + "/api/Logs_v2", json))
                            {
                                File.Delete(file);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        File.Delete(file);
                    }
                }
            }

            // Reached only when no exception escaped the loop.
            hasFinished = true;
        }

        /// <summary>
        /// Returns true only for a 2xx response; non-success status codes, network errors and the
        /// 15-second timeout are all logged and reported as false.
        /// </summary>
        private static async Task<bool> UploadLogsAsync(string url, string payload)
        {
            var httpClient = new HttpClient();

            httpClient.Timeout = TimeSpan.FromSeconds(15);
            
            try
            {
                HttpResponseMessage response = await httpClient.PostAsync(url, new StringContent(payload, System.Text.Encoding.UTF8, "application/json"));
                response.EnsureSuccessStatusCode();
                return response.IsSuccessStatusCode;
            }
            catch (Exception e)
            {
                _log.Error("Could not send logs to the server", e);
                return false;
            }
        }
        
        private static readonly log4net.ILog _log =
            log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
