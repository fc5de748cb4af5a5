namespace SolriTia.LogRequestModels
{
    /// <summary>
    /// One usage line of a log file, as the Logger writes it and SolriTia.Statistics uploads it.
    /// </summary>
    public class LogData
    {
        public enum LogTypes
        {
            Insert,
            Placed,
            Material
        }

        public string GUID { get; set; }

        public string Extension { get; set; }

        public string StructType { get; set; }

        public string CadPlatform { get; set; }

        public LogTypes Type { get; set; }

        public string Extra { get; set; }
    }

    /// <summary>
    /// The body of one upload: the lines of one log file with the sender's version and user.
    /// </summary>
    public class LogContainer
    {
        public LogData[] Logs { get; set; }

        public string Version { get; set; }

        public string UserGUID { get; set; }
    }
}
