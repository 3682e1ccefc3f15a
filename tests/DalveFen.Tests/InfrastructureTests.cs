using DalveFen.Infrastructure.Audio;
using DalveFen.Infrastructure.System;
using DalveFen.Infrastructure.System.Dtos;
using DalveFen.Infrastructure.Vocal;
using DalveFen.Infrastructure.Vocal.Dtos;
using DalveFen.Logger.Core.Services;
using Microsoft.Extensions.DependencyInjection;

namespace DalveFen.Tests;

/// <summary>The board driver (BrivazoAdapter over VocalWrapper) on the board stand-in, and the audio adapter on ALSA's null device.</summary>
[Collection("Board")]
public class InfrastructureTests(ProgramFixture program)
{
    private async Task<BrivazoAdapter> StartBoard(bool isOpra)
    {
        ProgramFixture.ReleaseBoard();
        Board.Command("reset");
        var adapter = new BrivazoAdapter(program.Services.GetRequiredService<ILoggingService>());
        adapter.SetBoardInfo(new BoardInfo { IsOpra = isOpra });
        Assert.Equal(ErrorType.Success, await adapter.Initialize(new InitInfo { IsVoipAgcEnabled = true, MaxRtpDecodeGain = 100 }));
        return adapter;
    }

    private static async Task<T> Raised<T>(Action<Action<T>> subscribe, string command)
    {
        var raised = new TaskCompletionSource<T>();
        subscribe(v => raised.TrySetResult(v));
        Board.Command(command);
        return await raised.Task.WaitAsync(TimeSpan.FromSeconds(5));
    }

    [Fact]
    public async Task Initialize_StartsAndConfiguresTheSdk()
    {
        using var adapter = await StartBoard(isOpra: false);

        Assert.Equal("1", Board.Command("get-cfg 0_voip_agc_enable"));
        Assert.Equal("25", Board.Command("get-control 2057"));   // volume control mix, Brivazo default
        Assert.Equal("1", Board.Command("get-led 4106 -1"));     // E1 handset LED
        Assert.Contains("17-0", Board.Command("conference"));    // every SIP port heard on the unselected speaker
    }

    [Fact]
    public async Task BoardInputs_RaiseTheAdapterEvents()
    {
        using var adapter = await StartBoard(isOpra: false);

        Assert.Equal(42, await Raised<int>(h => adapter.OnSelectedVolumeChanged += h, "control 1025 42"));
        Assert.True(await Raised<bool>(h => adapter.OnPrimaryHandsetPttChanged += h, "control 1032 1"));   // debounced on the timer tick
    }

    [Fact]
    public async Task LedGainAndRelaySetters_ReachTheBoard()
    {
        using var adapter = await StartBoard(isOpra: true);

        Assert.Equal(ErrorType.Success, await adapter.SetOpraRedLed(true));
        Assert.Equal(ErrorType.Success, await adapter.SetMax9768OpraSpeakerGain(12));
        Assert.Equal(ErrorType.Success, await adapter.SetRelayOneEnable(true));

        Assert.Equal("1", Board.Command("get-led 4099 -1"));
        Assert.Equal("12", Board.Command("get-gain 532"));
        Assert.Equal("1", Board.Command("get-control 2071"));
    }

    [Fact]
    public async Task RecordingFileMove_KeepsTheRecordingWhenTheCopyFails()
    {
        var (folder, source) = (Path.Combine(program.TempDir, "recordings"), Path.Combine(program.TempDir, "call.pcm"));
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "call.pcm"), "earlier");   // a file of that name is already there
        File.WriteAllText(source, "samples");
        var system = program.Services.GetRequiredService<ISystemAdapter>();

        Assert.False(await system.MoveLocalRecordingFileToSdCard(source));
        Assert.Equal("samples", File.ReadAllText(source));
    }

    [Fact]
    public async Task AudioAdapter_PlaysAFileAndReportsItsEnd()
    {
        var wav = new byte[44 + 1600];
        "RIFF"u8.CopyTo(wav); BitConverter.TryWriteBytes(wav.AsSpan(4), wav.Length - 8); "WAVEfmt "u8.CopyTo(wav.AsSpan(8));
        BitConverter.TryWriteBytes(wav.AsSpan(16), 16); BitConverter.TryWriteBytes(wav.AsSpan(20), (short)1); BitConverter.TryWriteBytes(wav.AsSpan(22), (short)1);
        BitConverter.TryWriteBytes(wav.AsSpan(24), 8000); BitConverter.TryWriteBytes(wav.AsSpan(28), 16000); BitConverter.TryWriteBytes(wav.AsSpan(32), (short)2);
        BitConverter.TryWriteBytes(wav.AsSpan(34), (short)16); "data"u8.CopyTo(wav.AsSpan(36)); BitConverter.TryWriteBytes(wav.AsSpan(40), 1600);
        File.WriteAllBytes(Path.Combine(program.AudioDirectory, "test-beep.wav"), wav);
        var audio = program.Services.GetRequiredService<IAudioAdapter>();
        var finished = new TaskCompletionSource<int>();
        audio.OnPlaybackFinished += id => finished.TrySetResult(id);

        Assert.Contains(audio.GetAudioFiles(), f => Path.GetFileName(f) == "test-beep.wav");
        Assert.True(await audio.Play("test-beep.wav", 77, 50));
        Assert.Equal(77, await finished.Task.WaitAsync(TimeSpan.FromSeconds(5)));
    }
}
