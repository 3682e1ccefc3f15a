/*
 * Names an update file for a client type and where to save it.
 */
namespace DalveFen.Core.Services.ConfigService.Dtos
{
    public class UpdatePackage
    {
        public string ClientType { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// Defaults to /tmp when no directory is given.
        /// </summary>
        public string PackageDownloadDirectory { get; set; } = "/tmp";
        public string CurrentVersion { get; set; }
    }
}
