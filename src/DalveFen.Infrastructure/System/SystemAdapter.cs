/*
 * Carries out device-level operations on a Linux host by running commands and scripts and by
 * handling files. These cover CA certificate upkeep, reboot, power-off, process exit, application
 * and OS updates, the network address, interface recycling, app mode, log archiving, recording
 * file moves and SNTP time sync. Nearly every operation goes through StartProcess, which disposes
 * the previously stored process and returns the new one. Callers keep that process in the shared
 * _process field, so only the most recent handle is held. A null process means the command could
 * not be started. Configuration supplies the recording temp folder and an optional customer CA
 * file path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using NLog;
using DalveFen.Infrastructure.System.Dtos;
using DalveFen.Logger.Core.Services;

namespace DalveFen.Infrastructure.System
{
    public class SystemAdapter : ISystemAdapter
    {
        private readonly ILoggingService _loggingService;
        /// <summary>
        /// Target folder for MoveLocalRecordingFileToSdCard. When the config key is absent or
        /// empty, that method returns false without copying anything.
        /// </summary>
        private readonly string _recordingTempFolder;
        
        /// <summary>
        /// Default customer CA file, replaced when System:CustomerCaCertificateFilePath is set. The
        /// default lies inside _gdCaCertificateDirectory, so a NonGdCertificate delete also removes
        /// it.
        /// </summary>
        private readonly string _customerCaCertificateFilePath = "/usr/share/ca-certificates/telranor/telranor-customer-ca.crt";
        /// <summary>
        /// Holds the process most recently started. StartProcess disposes it before launching the
        /// next one.
        /// </summary>
        private Process? _process;
        /// <summary>
        /// Directory scanned by DeleteCaCertificates. Only files whose paths contain one of the two
        /// root certificate names survive a NonGdCertificate delete.
        /// </summary>
        private readonly string _gdCaCertificateDirectory = "/usr/share/ca-certificates/telranor";

        public SystemAdapter(ILoggingService loggingService, IConfiguration configuration)
        {
            _loggingService = loggingService;
            _recordingTempFolder = configuration["Debug:RecordingFileTempDirectory"];

            var customerCaCertificateFilePath = configuration["System:CustomerCaCertificateFilePath"];
            // A blank or whitespace-only value keeps the default path. Any other value is trimmed
            // before use.
            if(!string.IsNullOrWhiteSpace(customerCaCertificateFilePath))
                _customerCaCertificateFilePath = customerCaCertificateFilePath.Trim();
            AddToLog(LogLevel.Info, $"CA certificate file path: {_customerCaCertificateFilePath}");
        }

        public Task<bool> ReloadCaCertificates()
        {
            // Waits for the reload script and captures its output. The result is true whenever the
            // script could be started.
            _process = StartProcess("/opt/telranor/scripts/reload-ca-certificates.sh", "", out var standardOutput, true, true);
            AddToLog(LogLevel.Info, "Reload CA certificate command output " + standardOutput);
            return Task.FromResult(_process != null);
        }

        public Task<bool> DeleteCaCertificates(CaCertificateType type)
        {
            AddToLog(LogLevel.Info, $"Delete CA certificates type:{type}");
            try
            {
                // NonGdCertificate removes every file in the directory except the two root
                // certificates. CustomerCaCertificate removes only the customer file. Any other
                // type deletes nothing and still returns true.
                if (type == CaCertificateType.NonGdCertificate)
                {
                    // Delete non telranor certificates
                    var files = Directory.GetFiles(_gdCaCertificateDirectory);
                    foreach (var f in files)
                    {
                        if(f.Contains("telranor-device-root-ca.crt") || f.Contains("telranor-root-ca.crt")) continue;
                        File.Delete(f);
                    }
                }
                else if (type == CaCertificateType.CustomerCaCertificate)
                {
                    // File.Delete does not throw for an absent file when its directory exists, so
                    // a repeated delete still returns true.
                    File.Delete(_customerCaCertificateFilePath);
                }
            }
            catch (Exception ex)
            {
                AddToLog(LogLevel.Error, "Failed to delete certificate:" + ex.StackTrace);
                return Task.FromResult(false);
            }
            return Task.FromResult(true);
        }

        public async Task<bool> UpdateCustomerCaCertificate(string content)
        {
            try
            {
                // Empty content is rejected before anything is deleted, so the existing
                // certificates stay in place.
                if (string.IsNullOrEmpty(content)) return false;

                // Clears the certificate directory first, keeping the two root files, so the
                // written file becomes the only customer certificate there. The delete result is
                // not checked, and the write goes ahead regardless.
                await DeleteCaCertificates(CaCertificateType.NonGdCertificate);
                await File.WriteAllTextAsync(_customerCaCertificateFilePath, content);
            }
            catch (Exception ex)
            {
                AddToLog(LogLevel.Error, "Failed to update certificate:" + ex.StackTrace);
                return false;
            }
            return true;
        }

        public async Task<string> ReadCustomerCaCertificate()
        {
             // Returns the file text unchanged, or an empty string when no customer certificate
             // exists.
             if(File.Exists(_customerCaCertificateFilePath))
             {
                return await File.ReadAllTextAsync(_customerCaCertificateFilePath);
             }
             return string.Empty;
        }

        public Task<bool> Reboot()
        {
            // True means the reboot command started and exited. It does not confirm that the
            // device restarted.
            _process = StartProcess("reboot", "", out var standardOutput);
            AddToLog(LogLevel.Info, "Reboot command output " + standardOutput);
            return Task.FromResult(_process != null);
        }

        public bool Restart()
        {
            AddToLog(LogLevel.Info, "Restart exit");
            // Ends the whole process with exit code 1, so callers never receive the return value.
            Environment.Exit(1);
            return true;
        }

        public Task<bool> Shutdown()
        {
            // Follows the same pattern as Reboot, using poweroff.
            _process = StartProcess("poweroff", "", out var standardOutput);
            AddToLog(LogLevel.Info, "Power off command output " + standardOutput);
            return Task.FromResult(_process != null);
        }

        public async Task<bool> RunUpdateProcesses()
        {
            try
            {
                // The package must already be at /tmp/dalvefen.zip. Extraction must succeed before
                // the extracted script runs, and the first false stops the chain.
                var success = await GetUpdatePackage();
                if (!success) return false;
                success = await RunUpdatePackage();
                if (!success) return false;
            }
            catch (Exception ex)
            {
                AddToLog(LogLevel.Error, "Failed to update brivazo:" + ex.StackTrace);
                return false;
            }
            return true;
        }

        public Task<string> GetCurrentOsVersion()
        {
            // Runs the SD card mount init script before reading the version. Unlike GetOsVersion,
            // it returns the raw grep line, newline included, without parsing it.
            _process = StartProcess("/etc/init.d/S94mount-sd-card", "start", out var standardOutput);
            if (_process == null) return Task.FromResult(string.Empty);
            AddToLog(LogLevel.Info, $"Mount command output {standardOutput}");
            AddToLog(LogLevel.Info, $"{standardOutput?.Trim(new []{'\n', '\r'})}");
            
            _process = StartProcess("grep", "VERSION= /etc/os-release", out var output);
            if (_process == null) return Task.FromResult(string.Empty);
            AddToLog(LogLevel.Info, $"Os version command output {output}");

            return Task.FromResult(output);
        }

        public Task<string> GetOsVersion()
        {
            _process = StartProcess("grep", "VERSION= /etc/os-release", out var output);
            if (_process == null) return Task.FromResult(string.Empty);
            AddToLog(LogLevel.Info, "Os version command output " + output);

            try
            {
                // Keeps the text after the last '=' and strips "Rev", every lowercase "v", spaces
                // and line breaks, so "VERSION=v1.4\n" becomes "1.4". With no '=' the whole line
                // is kept, because LastIndexOf gives -1. Any exception is ignored, and the text is
                // returned as far as it was processed.
                output = output?.Substring(output.LastIndexOf('=') + 1,
                    output.Length - output.LastIndexOf('=') - 1);
                output = output?.Replace("Rev", "").Replace("v", "").Trim().Trim(new []{'\r', '\n'});
            }
            catch (Exception)
            {

            }
            AddToLog(LogLevel.Info, "Current version of OS: " + output);
            return Task.FromResult(output); 
        }

        public async Task<bool> ExecuteOsUpdate()
        {
            const string updateShellCommand = "/opt/telranor/artemis/dalvefen/Scripts/extract-and-update-os.sh";
            // A missing script is only logged. chmod and the run are still attempted and succeed
            // or fail on their own.
            if (!File.Exists(updateShellCommand)) AddToLog(LogLevel.Error, $"Update shell file does not exist");
            _process = StartProcess("chmod", $"755 {updateShellCommand}", out var standardOutputChmod);
            if (_process == null) return false;
            AddToLog(LogLevel.Info, $"Update shell command output {standardOutputChmod}");

            await Task.Delay(500);
            
            _process = StartProcess(updateShellCommand, "", out var standardOutput);
            if (_process == null) return false;
            AddToLog(LogLevel.Info, $"Os update command output {standardOutput}");

            await Task.Delay(500);

            if (!string.IsNullOrEmpty(standardOutput)) AddToLog(LogLevel.Info, standardOutput);

            // True is returned only when /opt/update/run/emmc-updater.run exists after the script,
            // and in that case a reboot is started first. Otherwise the result is false, even
            // though the script ran.
            if (File.Exists("/opt/update/run/emmc-updater.run"))
            {
                AddToLog(LogLevel.Info, "Rebooting device to flash EMMC");
                await Reboot();
                return true;
            }

            return false;
        }
        public Task<bool> UpdateAsoundrcFile()
        {
            try
            {
                // Copies the ALSA config to /.asoundrc at the file system root. True means cp
                // started and exited, not that the copy worked.
                _process = StartProcess("cp", "/opt/telranor/artemis/dalvefen/Audio/Files/Alsa/.asoundrc /.asoundrc", out var standardOutput);
                if (_process == null) return Task.FromResult(false);
                AddToLog(LogLevel.Info, "Sound rec command output " + standardOutput);
            }
            catch (Exception ex)
            {
                AddToLog(LogLevel.Error, "Failed to update ALSA sound rec file:" + ex.StackTrace);
                return Task.FromResult(false);
            }
            return Task.FromResult(true);
        }

        public string GetIpAddress()
        {
            // Picks the first Ethernet interface that is up and has an IPv4 address. Wireless and
            // loopback interfaces are never chosen.
            var networkInterface = NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(ni => 
                    ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet &&
                    ni.OperationalStatus == OperationalStatus.Up &&
                    ni.GetIPProperties().UnicastAddresses.Any(ip => ip.Address.AddressFamily == AddressFamily.InterNetwork)
                );

            // Returns that interface's first IPv4 address as text, or an empty string when no
            // interface qualifies.
            var ipAddress = networkInterface?.GetIPProperties().UnicastAddresses
                .FirstOrDefault(ip => ip.Address.AddressFamily == AddressFamily.InterNetwork)?.Address.ToString();

            if (ipAddress is null)
            {
                ipAddress = "";
            }

            return ipAddress;
        }

        public Task<bool> RecycleNetworkInterface()
        {
            // Takes eth0 down and back up in that order, then runs ifconfig with no arguments only
            // to log the resulting state. A failure to start any step stops the sequence with
            // false.
            _process = StartProcess("ifconfig", "eth0 down", out var standardOutput);
            if (_process == null) return Task.FromResult(false);
            AddToLog(LogLevel.Info, "Network interface down " + standardOutput);

            _process = StartProcess("ifconfig", "eth0 up", out var standardOutput2);
            if (_process == null) return Task.FromResult(false);
            AddToLog(LogLevel.Info, "Network interface up " + standardOutput2);
            
            _process = StartProcess("ifconfig", "", out var standardOutput3);
            if (_process == null) return Task.FromResult(false);
            AddToLog(LogLevel.Info, "Network interface down " + standardOutput3);
            return Task.FromResult(true);
        }
        public int GetAppMode()
        {
            int result;
            // The process-level value wins, then the machine-level value, then "Production". Only
            // the exact, case-sensitive "Ate" maps to 2, and everything else maps to 1.
            string? appMode = Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT", EnvironmentVariableTarget.Process) ?? Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT", EnvironmentVariableTarget.Machine) ?? "Production";
            AddToLog(LogLevel.Info, $"Environment variable {appMode}");
            if (appMode == "Ate")
                result = 2;
            else
                result = 1;

            return result;
        }
        public Task<bool> SetAppMode(int appMode)
        {
            try
            {
                string environmentName = "production";
                // Mode 2 selects "ate" and every other number selects "production". That word is
                // passed as the only argument to the environment script.
                if (appMode == 2)
                    environmentName = "ate";
                const string setEnvironmentScript = "/opt/telranor/artemis/dalvefen/Scripts/set-environment.sh";

                // A missing script is only logged, and chmod and the run are still attempted.
                if (!File.Exists(setEnvironmentScript)) AddToLog(LogLevel.Error, $"Environment shell file does not exist");
                _process = StartProcess("chmod", $"755 {setEnvironmentScript}", out var standardOutputChmod);
                if (_process == null) return Task.FromResult(false);
                AddToLog(LogLevel.Info, $"Environment shell command output {standardOutputChmod}");
                _process = StartProcess(setEnvironmentScript, environmentName, out var standardOutput);
                if (_process == null) return Task.FromResult(false);
                AddToLog(LogLevel.Info, $"Set app mode {environmentName}, output:{standardOutput}");
            }
            catch (Exception ex)
            {
                AddToLog(LogLevel.Error, "Failed to app mode:" + ex.StackTrace);
                return Task.FromResult(false);
            }
            return Task.FromResult(true);
        }
        public Task<bool> CompressLogFiles(string targetFilePath)
        {
            // The arguments are passed as one string that gets split on whitespace and quotes.
            // Paths with spaces, tabs, line breaks, quotes or backslashes are therefore refused,
            // so the path stays a single tar argument.
            if (targetFilePath?.IndexOfAny(new[] { ' ', '\t', '\n', '\r', '"', '\'', '\\' }) >= 0)
            {
                AddToLog(LogLevel.Error, "Invalid log archive file path");
                return Task.FromResult(false);
            }
            // Removes an older archive so tar writes a fresh one.
            if (File.Exists(targetFilePath)) File.Delete(targetFilePath);
            var excludeSdRecordings = "/mnt/data/backups/recordings";
            // Archives the application log folder and /mnt/data/backups, except the recordings
            // subfolder. The -v flag makes tar list the files on standard output, and that list is
            // logged at trace level.
            _process = StartProcess("tar", $"--exclude={excludeSdRecordings} -czvf {targetFilePath} /var/log/braneza/artemis/dalvefen /mnt/data/backups", out var standardOutput);
            if (_process == null) return Task.FromResult(false);
            AddToLog(LogLevel.Trace, $"Log files compress to {targetFilePath}, output:{standardOutput}");
            return Task.FromResult(true);
        }

        public Task<bool> MoveLocalRecordingFileToSdCard(string recordingFilePath)
        {
            var isCopied = false;
            try
            {
                // Returns false with no side effects when the source file is absent or no temp
                // folder is configured.
                if (!File.Exists(recordingFilePath) || string.IsNullOrEmpty(_recordingTempFolder))
                    return Task.FromResult(false);

                if (!Directory.Exists(_recordingTempFolder))
                {
                    Directory.CreateDirectory(_recordingTempFolder);
                }

                var fileName = Path.GetFileName(recordingFilePath);
                var filePath = Path.Combine(_recordingTempFolder, fileName);

                // File.Copy does not overwrite. An existing file of the same name in the temp
                // folder makes it throw, isCopied stays false and the source is kept.
                File.Copy(recordingFilePath, filePath);
                isCopied = true;
                AddToLog(LogLevel.Info, $"Sample recording file moved to {filePath}");
            }
            catch (Exception ex)
            {
                AddToLog(LogLevel.Error, "Failed to move recording file to temp folder:" + ex.StackTrace);
                return Task.FromResult(false);
            }
            finally
            {
                // The source is deleted only after a completed copy, so a failed copy never loses
                // the file.
                if (isCopied && File.Exists(recordingFilePath)) File.Delete(recordingFilePath);
            }
            return Task.FromResult(true);
        }

        public BoardInfo GetBoardInfo()
        {
            // A new Board is built on each call, so changes to its environment variables take
            // effect on the next call.
            return new Board().GetBoardInfo();
        }

        private Task<bool> GetUpdatePackage()
        {
            try
            {
                // Removes any earlier extraction so stale files do not mix with the new package
                // that unzip -o writes into /tmp.
                _process = StartProcess("rm", "-rf /tmp/dalvefen", out var standardOutput);
                if (_process == null) return Task.FromResult(false);
                AddToLog(LogLevel.Info, "Remove folder command output " + standardOutput);

                _process = StartProcess("unzip", $"-o /tmp/dalvefen.zip -d /tmp", out var standardOutput1);
                if (_process == null) return Task.FromResult(false);
                AddToLog(LogLevel.Info, "Unzip command output " + standardOutput1);
            }
            catch (Exception ex)
            {
                AddToLog(LogLevel.Error, "Failed to get update package:" + ex.StackTrace);
                return Task.FromResult(false);
            }
            return Task.FromResult(true);
        }

        private Task<bool> RunUpdatePackage()
        {
            try
            {
                const string updateShellCommand = "/tmp/dalvefen/Scripts/extract-and-update.sh";
                // A missing script is only logged, and chmod and the run are still attempted.
                if(!File.Exists(updateShellCommand))AddToLog(LogLevel.Error, $"Update shell file does not exist");
                _process = StartProcess("chmod", $"755 /tmp/dalvefen/Scripts/extract-and-update.sh", out var standardOutput);
                if (_process == null) return Task.FromResult(false);
                AddToLog(LogLevel.Info, "Update shell command output " + standardOutput);

                _process = StartProcess( updateShellCommand, "", out var standardOutput1);
                if (_process == null) return Task.FromResult(false);
                AddToLog(LogLevel.Info, "Update shell command output " + standardOutput1);
            }
            catch (Exception ex)
            {
                AddToLog(LogLevel.Error, "Failed to run update package:" + ex.StackTrace);
                return Task.FromResult(false);
            }
            return Task.FromResult(true);
        }

        public async Task<bool> UpdateDateTime(string artemisServiceUrl)
        {
            // Runs the SNTP init script. Only when its output contains "FAIL" is the given service
            // URL tried as a time server, and the method returns true in every case.
            _process = StartProcess("/etc/init.d/S48sntp", "start", out var standardOutput);
            AddToLog(LogLevel.Info, "Updated datetime using SNTP: " + standardOutput?.Trim());
            if (!string.IsNullOrEmpty(standardOutput) && standardOutput.Contains("FAIL"))
            {
                await UpdateSntpUrl(artemisServiceUrl);
            }
            return true;
        }

        private async Task<bool> UpdateSntpUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                AddToLog(LogLevel.Error, "Invalid SNTP URL " + url);
                return false;
            }

            var sanitizedUrl = url.Replace("https://", "").Replace("/", "");
            // The work runs on a thread pool task but is awaited, so the caller still waits for
            // the probe and any config update.
            await Task.Run(async () =>
            {
                if (string.IsNullOrEmpty(sanitizedUrl)) return;
                // Makes up to three probes. A success breaks out of the loop, and after the third
                // failure the method returns without touching the SNTP config.
                var retries = 3;
                while (retries > 0)
                {
                    try
                    {
                        GetNetworkTime(sanitizedUrl);
                        break;
                    }
                    catch (Exception ex)
                    {
                        AddToLog(LogLevel.Error, "Failed to get datetime from server " + sanitizedUrl + ": " + ex.Message);
                        if(--retries == 0) return;
                    }
                }

                // Skips the rewrite when the config already names this host.
                if (await IsCurrentSntpServerUrlSame(sanitizedUrl))
                    return;

                // update SNTP server in /etc/init.d/S48sntp. format: SNTP_SERVERS="time.windows.com"
                await UpdateSntpServerUrl(sanitizedUrl);
            });
            return true;
        }

        private Task<bool> IsCurrentSntpServerUrlSame(string url)
        {
            if (string.IsNullOrEmpty(url)) return Task.FromResult(false);
            // With escapeQuotes false, the quotes group the pattern into one grep argument instead
            // of reaching grep as literal characters.
            _process = StartProcess("grep", "\"^SNTP_SERVERS\" /etc/init.d/S48sntp", out var standardOutput, true, false);
            // Compares the trimmed grep line with the exact form SNTP_SERVERS="host", so for
            // example.com it must read SNTP_SERVERS="example.com". Any other output, including
            // empty output, counts as changed.
            var sntpServerUrlChanged = standardOutput?.Trim() != $"SNTP_SERVERS=\"{url}\"";
            AddToLog(LogLevel.Info, $"NTP server (current: {standardOutput?.Trim()}, url: {url}, diff:{sntpServerUrlChanged})");
            return Task.FromResult(!sntpServerUrlChanged);
        }

        private Task<bool> UpdateSntpServerUrl(string url)
        {
            if (string.IsNullOrEmpty(url)) return Task.FromResult(false);
            // CheckHostName rejects text that is neither a DNS name nor an IP address, so only
            // host-shaped text reaches the sed expression.
            if (Uri.CheckHostName(url) == UriHostNameType.Unknown)
            {
                AddToLog(LogLevel.Error, "Invalid SNTP server " + url);
                return Task.FromResult(false);
            }
            // sed -i rewrites the line starting with SNTP_SERVERS in place to SNTP_SERVERS="url".
            // The init script is then run again so it syncs with the new server.
            _process = StartProcess("sed", "-i \"s/^SNTP_SERVERS.*/SNTP_SERVERS=\\\"" + url + "\\\"/\" /etc/init.d/S48sntp", out var standardOutput, true, false);
            AddToLog(LogLevel.Info, $"Updated SNTP server url to {url}: " + standardOutput?.Trim());
            _process = StartProcess("/etc/init.d/S48sntp", "start", out var standardOutput2);
            AddToLog(LogLevel.Info, $"Updated datetime using SNTP with {url}: " + standardOutput2?.Trim());

            return Task.FromResult(true);
        }

        private static void GetNetworkTime(string? ntpServer = null)
        {
            ntpServer ??= "time.windows.com";
            // This is a 48-byte SNTP packet. Its first byte, 0x1B, sets leap indicator 0, version
            // 3 and client mode.
            var ntpData = new byte[48];
            ntpData[0] = 0x1B;

            // Uses the first address that DNS returns, together with the standard NTP port 123.
            var addresses = Dns.GetHostEntry(ntpServer).AddressList;
            var ipEndPoint = new IPEndPoint(addresses[0], 123);

            const ulong uLongMsPerSecond = 1000;

            const ulong uFractionMsPower = 4294967296uL;

            ulong seconds;
            ulong fraction;

            using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                socket.Connect(ipEndPoint);
                // The 3000 ms receive timeout makes a silent server throw instead of blocking.
                // UpdateSntpUrl counts that as one failed attempt.
                socket.ReceiveTimeout = 3000;
                socket.Send(ntpData);
                socket.Receive(ntpData);
                socket.Close();
            }

            // The server's transmit timestamp sits at bytes 40 to 47 as big-endian seconds
            // followed by a 32-bit fraction. BitConverter reads in host order, so each value is
            // byte-swapped for a little-endian host.
            seconds = BitConverter.ToUInt32(ntpData, 40);
            fraction = BitConverter.ToUInt32(ntpData, 44);

            seconds = SwapEndianness(seconds);
            fraction = SwapEndianness(fraction);

            // The fraction is scaled by 1000/2^32, so a fraction of 0x80000000 adds 500 ms. The
            // result is only checked for zero, which makes this call a reachability probe that
            // sets no clock.
            var milliseconds = seconds * uLongMsPerSecond + fraction * uLongMsPerSecond / uFractionMsPower;

            if(milliseconds == 0) throw new Exception("Invalid milliseconds");
        }

        private static uint SwapEndianness(ulong x)
        {
            // Reverses the four low bytes, so 0x11223344 becomes 0x44332211. Bits above the low 32
            // are masked out.
            return (uint)(((x & 0x000000ff) << 24) +
                           ((x & 0x0000ff00) << 8) +
                           ((x & 0x00ff0000) >> 8) +
                           ((x & 0xff000000) >> 24));
        }

        private Process? StartProcess(string filename, string arguments, out string standardOutput, bool waitForExit = true, bool escapeQuotes = true)
        {
            standardOutput = "";
            // Disposing releases the earlier handle but does not stop that process. A handle
            // returned by an earlier call is unusable afterwards.
            _process?.Dispose();
            try
            {
                // With escapeQuotes, each double quote becomes \" and reaches the program as a
                // literal quote instead of grouping words.
                var escapedArgs = escapeQuotes ? arguments.Replace("\"", "\\\"") : arguments;
                var startInfo = new ProcessStartInfo { RedirectStandardOutput = true, FileName = filename, UseShellExecute = false};
                if(!string.IsNullOrEmpty(escapedArgs ?? "")) startInfo.Arguments = escapedArgs ?? "";
                AddToLog(LogLevel.Info, "Start bash command " + filename + " " + startInfo.Arguments);
                var process = new Process { StartInfo = startInfo };
                if (!process.Start())
                {
                    AddToLog(LogLevel.Error, "Failed to bash command " + escapedArgs);
                    return null;
                }

                // Output is read to the end before WaitForExit, so a full output pipe cannot block
                // the child. Without waiting, standardOutput stays empty.
                if (waitForExit)
                {
                    standardOutput = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                }
                // The exit code is not examined, so callers treat any command that started as a
                // success.
                return process;
            }
            catch (Exception ex)
            {
                AddToLog(LogLevel.Error, "Failed to run bash command:" + ex.StackTrace);
                return null;
            }
        }

        private void AddToLog(LogLevel level, string message)
        {
            _loggingService.AddToLog(this, level, message);
        }
    }
}
