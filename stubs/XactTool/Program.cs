// Stand-in for XACT's build tool (the real one is a Windows program not available here).
// It writes only what MonoGame's XACT readers (AudioEngine, SoundBank, WaveBank) need:
// a settings file, a sound bank with one simple cue per name and an in-memory wave bank
// holding one short silent PCM wave per cue.
//
// Usage: dotnet run --project stubs/XactTool -- <outputDir> <cueName> [more cue names]

using System;
using System.IO;

namespace XactTool
{
    public static class Program
    {
        public const string SettingsFileName = "tfe_sounds.xgs";
        public const string SoundBankFileName = "Sound Bank.xsb";
        public const string WaveBankFileName = "Wave Bank.xwb";

        public const string SoundBankName = "Sound Bank";
        public const string WaveBankName = "Wave Bank";

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: XactTool <outputDir> <cueName> [more cue names]");
                return 1;
            }

            string outputDir = args[0];
            string[] cueNames = new string[args.Length - 1];
            Array.Copy(args, 1, cueNames, 0, cueNames.Length);
            for (int i = 0; i < cueNames.Length; i++)
            {
                if (Array.IndexOf(cueNames, cueNames[i]) != i)
                {
                    Console.Error.WriteLine("duplicate cue name: " + cueNames[i]);
                    return 1;
                }
            }

            Directory.CreateDirectory(outputDir);

            WriteFile(Path.Combine(outputDir, SettingsFileName), GlobalSettingsWriter.Build());
            WriteFile(Path.Combine(outputDir, SoundBankFileName), SoundBankWriter.Build(SoundBankName, WaveBankName, cueNames));
            WriteFile(Path.Combine(outputDir, WaveBankFileName), WaveBankWriter.Build(WaveBankName, cueNames.Length));
            return 0;
        }

        private static void WriteFile(string path, byte[] data)
        {
            File.WriteAllBytes(path, data);
            Console.WriteLine("wrote " + path + " (" + data.Length + " bytes)");
        }
    }
}
