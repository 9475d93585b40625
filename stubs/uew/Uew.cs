// Stand-in for the external enrollment program uew.exe: appends each argument it was started with
// (one per line, as received) and then its working folder as "cwd=<folder>" to "uew.txt" in the
// stand-in state folder (see StubState).
using System;
using System.IO;

namespace Stubs
{
    static class Uew
    {
        static void Main(string[] args)
        {
            Directory.CreateDirectory(StubState.Folder);
            string file = Path.Combine(StubState.Folder, "uew.txt");
            File.AppendAllLines(file, args);
            File.AppendAllText(file, "cwd=" + Environment.CurrentDirectory + "\n");
        }
    }
}
