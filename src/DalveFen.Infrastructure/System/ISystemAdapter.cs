using DalveFen.Infrastructure.System.Dtos;

namespace DalveFen.Infrastructure.System
{
    public interface ISystemAdapter
    {
        Task<bool> ReloadCaCertificates();
        Task<bool> DeleteCaCertificates(CaCertificateType type);
        Task<bool> UpdateCustomerCaCertificate(string content);
        Task<string> ReadCustomerCaCertificate();
        Task<bool> Reboot();
        bool Restart();
        Task<bool> Shutdown();
        Task<bool> RunUpdateProcesses();
        Task<string> GetCurrentOsVersion();
        Task<string> GetOsVersion();
        Task<bool> ExecuteOsUpdate();
        Task<bool> UpdateAsoundrcFile();
        string GetIpAddress();
        Task<bool> RecycleNetworkInterface();
        int GetAppMode();
        Task<bool> SetAppMode(int appMode);
        Task<bool> CompressLogFiles(string targetFilePath);
        Task<bool> MoveLocalRecordingFileToSdCard(string recordingFilePath);
        BoardInfo GetBoardInfo();
        Task<bool> UpdateDateTime(string artemisServiceUrl);
    }
}
