using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Microsoft.Extensions.Configuration;
using NLog;
using DalveFen.Logger.Core.Services;

namespace DalveFen.Infrastructure.Audio
{
    /// <summary>
    /// Plays the alert WAV files of the audio folder through ALSA (aplay of alsa-utils), one at a time.
    /// </summary>
    public class AudioAdapter : IAudioAdapter
    {
        private readonly ILoggingService _loggingService;
        private readonly string _audioDirectory;
        private readonly string _alsaDevice;
        private readonly object _lockObj = new object();
        private Process _process;

        public event Action<int> OnPlaybackFinished = delegate { };

        public AudioAdapter(ILoggingService loggingService, IConfiguration configuration)
        {
            _loggingService = loggingService;
            _audioDirectory = configuration["System:Audio:AlertAudioDirectory"] ?? "";
            _alsaDevice = configuration["System:Audio:AlsaDevice"];
            AddToLog(LogLevel.Info, $"Audio directory: {_audioDirectory}, ALSA device: {_alsaDevice ?? "default"}");
        }

        public List<string> GetAudioFiles()
        {
            if (!Directory.Exists(_audioDirectory)) return new List<string>();
            return Directory.GetFiles(_audioDirectory, "*.wav").OrderBy(f => f).ToList();
        }

        public async Task<bool> Play(string fileName, int id, int volume)
        {
            await Stop();
            var filePath = Path.Combine(_audioDirectory, fileName ?? "");
            if (!File.Exists(filePath))
            {
                AddToLog(LogLevel.Error, $"Audio file {filePath} does not exist");
                return false;
            }

            try
            {
                var wave = SetVolume(await File.ReadAllBytesAsync(filePath), volume);
                var info = new ProcessStartInfo { FileName = "aplay", UseShellExecute = false, RedirectStandardInput = true };
                info.ArgumentList.Add("-q");
                if (!string.IsNullOrEmpty(_alsaDevice))
                {
                    info.ArgumentList.Add("-D");
                    info.ArgumentList.Add(_alsaDevice);
                }
                info.ArgumentList.Add("-");
                var process = new Process { StartInfo = info, EnableRaisingEvents = true };
                process.Exited += (_, _) => PlaybackExited(process, id);
                lock (_lockObj)
                {
                    process.Start();
                    _process = process;
                }
                AddToLog(LogLevel.Info, $"Playing {filePath} id:{id} volume:{volume}");
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await process.StandardInput.BaseStream.WriteAsync(wave);
                        process.StandardInput.Close();
                    }
                    catch (IOException) { } // stopped while playing
                });
                await process.WaitForExitAsync(); // the alarm loop goes on when the file ends or is stopped
                return true;
            }
            catch (Exception ex)
            {
                AddToLog(LogLevel.Error, $"Failed to play {filePath}: {ex.Message}");
                return false;
            }
        }

        public Task<bool> Stop()
        {
            Process process;
            lock (_lockObj)
            {
                process = _process;
                _process = null;
            }
            if (process == null) return Task.FromResult(true);
            try
            {
                if (!process.HasExited) process.Kill();
                AddToLog(LogLevel.Info, "Playback stopped");
            }
            catch (Exception ex)
            {
                AddToLog(LogLevel.Error, "Failed to stop playback: " + ex.Message);
                return Task.FromResult(false);
            }
            return Task.FromResult(true);
        }

        private void PlaybackExited(Process process, int id)
        {
            lock (_lockObj)
            {
                if (_process != process) return; // stopped
                _process = null;
            }
            AddToLog(process.ExitCode == 0 ? LogLevel.Info : LogLevel.Error, $"Playback finished id:{id}, aplay exit code:{process.ExitCode}");
            Task.Run(() => OnPlaybackFinished(id));
            process.Dispose(); // ended, not stopped: Stop can no longer take it
        }

        // Scales the PCM samples (8 or 16 bit) of the WAV "data" chunk by volume (0-100 %)
        private static byte[] SetVolume(byte[] wave, int volume)
        {
            var scale = Math.Clamp(volume, 0, 100) / 100d;
            var bits = 16;
            var pos = 12;
            while (pos + 8 <= wave.Length)
            {
                var chunk = Encoding.ASCII.GetString(wave, pos, 4);
                var size = (int)Math.Min(BitConverter.ToUInt32(wave, pos + 4), (uint)(wave.Length - pos - 8));
                if (chunk == "fmt " && size >= 16) bits = BitConverter.ToInt16(wave, pos + 22);
                if (chunk == "data")
                {
                    for (var i = pos + 8; i < pos + 8 + size; i += bits / 8)
                    {
                        if (bits == 8) wave[i] = (byte)(128 + (wave[i] - 128) * scale);
                        else if (bits == 16 && i + 1 < wave.Length) BitConverter.TryWriteBytes(wave.AsSpan(i), (short)(BitConverter.ToInt16(wave, i) * scale));
                        else break;
                    }
                    break;
                }
                pos += 8 + size + (size & 1);
            }
            return wave;
        }

        private void AddToLog(LogLevel level, string message)
        {
            _loggingService.AddToLog(this, level, message);
        }
    }
}
