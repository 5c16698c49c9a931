// Does the game server's part for a terminal: the current folder is the resource folder, and each line of standard
// input, "<license> <event> <JSON array of arguments>", is a client's event handed to the script.
using System;
using System.Linq;
using System.Threading;
using CitizenFX.Core;
using Newtonsoft.Json.Linq;

class Program
{
    static void Main()
    {
        new server.Server();
        Thread.Sleep(1000); // the script sets up its database before players join

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] parts = line.Split(new[] { ' ' }, 3);
            if (parts.Length < 2)
                continue;
            object[] args = parts.Length > 2 ? JArray.Parse(parts[2]).Cast<object>().ToArray() : new object[0];
            try
            {
                GameServer.Deliver(new Player("license:" + parts[0]), parts[1], args);
            }
            catch (Exception e)
            {
                Console.WriteLine(parts[1] + ": " + (e.InnerException ?? e).Message);
            }
        }
    }
}
