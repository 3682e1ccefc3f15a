using System.Runtime.InteropServices;
using System.Text;

namespace DalveFen.Tests;

/// <summary>Drives and reads the board stand-in (stubs/vocal) as a tester does, through its command interpreter.</summary>
public static class Board
{
    [DllImport("vocal", CallingConvention = CallingConvention.Cdecl)]
    private static extern int vocal_stub_command(string cmd, byte[] reply, int replySize);

    public static string Command(string cmd)
    {
        var reply = new byte[65536];
        vocal_stub_command(cmd, reply, reply.Length);
        return Encoding.UTF8.GetString(reply, 0, Array.IndexOf(reply, (byte)0)).Trim();
    }
}

[CollectionDefinition("Board", DisableParallelization = true)]
public class BoardCollection : ICollectionFixture<ProgramFixture> { }
