using System.Runtime.InteropServices;
using System.Text;

namespace DalveFen.Tests;

/// <summary>Drives and reads the board stand-in (stubs/vocal) as a tester does, through its command interpreter.</summary>
public static class Board
{
    [DllImport("vocal", CallingConvention = CallingConvention.Cdecl)]
    private static extern int vocal_stub_command(string cmd, byte[] reply, int replySize);

    [DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);

    /// <summary>The tests' board serves its tester socket apart from a board a person runs.</summary>
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void UseOwnSocket() => setenv("VOCAL_STUB_SOCKET", $"/tmp/vocal-stub-test-{Environment.ProcessId}.sock", 1);

    public static string Command(string cmd)
    {
        var reply = new byte[65536];
        vocal_stub_command(cmd, reply, reply.Length);
        return Encoding.UTF8.GetString(reply, 0, Array.IndexOf(reply, (byte)0)).Trim();
    }
}

[CollectionDefinition("Board", DisableParallelization = true)]
public class BoardCollection : ICollectionFixture<ProgramFixture> { }
