// Stand-in for rtcPipe.exe, the native WebRTC pipe: echoes each stdin line back on stdout; ends on "exit" or end of input.
using System;

namespace rtcPipe
{
    static class Program
    {
        static void Main()
        {
            string line;
            while ((line = Console.ReadLine()) != null && line != "exit")
            {
                Console.WriteLine(line);
            }
        }
    }
}
