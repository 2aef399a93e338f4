// A QAIT host for trying the adapter: it does the host's part and no more.
// Arguments: describe | license KEY | PLATFORM FEATURE [BOULDERFILE]
using System;
using System.IO;
using LitespeedQAITAdapter;
using QAITBase;

namespace QAITHost
{
    public static class Host
    {
        public static void Main(String[] args)
        {
            LitespeedQAITAdapterClass adapter = new LitespeedQAITAdapterClass();
            if (args[0] == "describe")
            {
                Console.WriteLine(adapter.Describe());
            }
            else if (args[0] == "license")
            {
                // EnterLicense always gets SQLLitespeed and MSS, so the key in args[1] is the only
                // input taken from the command line.
                Licensing licence;
                Console.WriteLine(adapter.EnterLicense("SQLLitespeed", "MSS", args[1], "", out licence) + ": " + licence.HowLicensed);
            }
            else
            {
                // Any other first argument is read as the platform, so args go in whole: platform,
                // feature, then an optional boulder file.
                Console.WriteLine(adapter.Execute(new LaunchParams(args)));
            }
        }
    }

    // The host's launch parameters: platform, feature and boulder file, valid when it exists.
    public class LaunchParams : IParams
    {
        private readonly String[] args;

        public LaunchParams(params String[] args)
        {
            this.args = args;
        }

        public String Platform()
        {
            return this.args[0];
        }

        public String Feature()
        {
            return this.args[1];
        }

        public Boolean BoulderFileValid()
        {
            // File.Exists gives false for null, so a missing third argument makes the file invalid
            // instead of throwing.
            return File.Exists(this.Boulderfile());
        }

        public String Boulderfile()
        {
            return this.args.Length > 2 ? this.args[2] : null;
        }
    }
}
