// Stand-in for the CitizenFX server runtime (not the real one): the server console and the resource's natives.
using System;
using System.IO;

namespace CitizenFX.Core
{
    public static class Debug
    {
        public static void WriteLine(string message)
        {
            Console.WriteLine(message);
        }
    }
}

namespace CitizenFX.Core.Native
{
    public static class API
    {
        // the resource is the folder the server runs in
        public static string GetCurrentResourceName()
        {
            return Path.GetFileName(Directory.GetCurrentDirectory());
        }

        public static string GetResourcePath(string resourceName)
        {
            return Directory.GetCurrentDirectory();
        }
    }
}
