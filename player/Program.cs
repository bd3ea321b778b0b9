// Stand-in for the Unity player's executable: reads commands one a line from stdin and prints what each did.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        var i = Array.IndexOf(args, "--data");
        var data = i >= 0 && i + 1 < args.Length ? args[i + 1] : Directory.CreateTempSubdirectory("player").FullName;
        var session = new PlayerSession(data, Environment.GetEnvironmentVariable("SERVER_URL") ?? "http://127.0.0.1:5080/");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            var output = session.Run(line);
            if (output.Length > 0) Console.WriteLine(output);
            if (line.Trim() == "quit" || UnityHost.QuitCount > 0) break;
        }
    }
}
