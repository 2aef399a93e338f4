// Stand-in for Litespeed for SQL Server's SLS.exe (see README).
using System;
using System.IO;
using Microsoft.Win32;

namespace SLS
{
    public static class Program
    {
        public static void Main(String[] args)
        {
            String folder = Path.GetDirectoryName(typeof(Program).Assembly.Location) + Path.DirectorySeparatorChar;
            if (args.Length == 1 && args[0] == "/install")
            {
                Registry.LocalMachine.CreateSubKey(@"Software\Imceda\SQLLiteSpeed").SetValue("InstallPath", folder);
                return;
            }
            String line = String.Join(" ", args);
            Console.WriteLine(line);
            File.AppendAllText(folder + "SLS.log", line + Environment.NewLine);
        }
    }
}
