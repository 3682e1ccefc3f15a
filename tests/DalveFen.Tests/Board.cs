using System.Runtime.InteropServices;
using System.Text;

namespace DalveFen.Tests;

/// <summary>Drives and reads the board stand-in (stubs/vocal) as a tester does, through its command interpreter.</summary>
public static class Board
{
    [DllImport("vocal", CallingConvention = CallingConvention.Cdecl)]
    private static extern int vocal_stub_command(string cmd, byte[] reply, int replySize);

    [DllImport("vocal", CallingConvention = CallingConvention.Cdecl)]
    private static extern void vocal_system_shutdown();

    /// <summary>
    /// Stops the SDK after the programs' own release, and waits until none (e.g. one whose start-up failed just now and
    /// shows it on the board) starts it again.
    /// </summary>
    public static void Release(Action unInitialize)
    {
        for (var i = 0; i < 20 && (i == 0 || !Command("state").StartsWith("{\"started\":0")); i++)
        {
            unInitialize();
            vocal_system_shutdown();
            Thread.Sleep(300);
        }
    }

    [DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);

    /// <summary>Where stubs/bin logs the OS commands the tests' programs issue.</summary>
    public static readonly string CommandsLog = Path.Combine(Path.GetTempPath(), $"dalvefen-test-{Environment.ProcessId}-commands.log");

    /// <summary>The tests' board serves its tester socket, and stubs/bin logs, apart from a board a person runs.</summary>
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void UseOwnSocketAndLog()
    {
        setenv("VOCAL_STUB_SOCKET", $"/tmp/vocal-stub-test-{Environment.ProcessId}.sock", 1);
        Environment.SetEnvironmentVariable("STUBS_BIN_LOG", CommandsLog);
    }

    public static string Command(string cmd)
    {
        var reply = new byte[65536];
        vocal_stub_command(cmd, reply, reply.Length);
        return Encoding.UTF8.GetString(reply, 0, Array.IndexOf(reply, (byte)0)).Trim();
    }
}

[CollectionDefinition("Board", DisableParallelization = true)]
public class BoardCollection : ICollectionFixture<ProgramFixture> { }
