namespace eBinderPrinterV3.Models
{
    /// <summary>
    /// Process-wide values set once at start (Program.Main) and read by the controllers.
    /// </summary>
    public sealed class Config
    {
        public static Config Instance { get; } = new Config();

        private Config() { }

        /// <summary>
        /// The folder the printer writes job files into and the queue is read from.
        /// </summary>
        public string LocalPath { get; set; }
    }
}
