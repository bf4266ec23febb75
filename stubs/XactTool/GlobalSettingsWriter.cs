// Stand-in for XACT's build tool (the real one is a Windows program not available here).
// Writes the global settings file (.xgs) with only what MonoGame's AudioEngine reads:
// the header, the categories and their names, the standard variables and their names.
// There are no RPC curves and no DSP (reverb) presets.

using System.IO;

namespace XactTool
{
    public static class GlobalSettingsWriter
    {
        private const uint Magic = 0x46534758; // "XGSF"
        private const ushort ToolVersion = 46;
        private const ushort FormatVersion = 42;

        // Index 0 is XACT's root category; sounds refer to categories by index.
        public const ushort CategoryGlobal = 0;
        public const ushort CategoryDefault = 1;
        public const ushort CategoryMusic = 2;

        private static readonly string[] s_categoryNames = { "Global", "Default", "Music" };

        private struct Variable
        {
            public string Name;
            public byte Flags; // 0x1 public, 0x2 read-only, 0x4 per-cue (else global), 0x8 reserved
            public float Initial;
            public float Min;
            public float Max;

            public Variable(string name, byte flags, float initial, float min, float max)
            {
                Name = name;
                Flags = flags;
                Initial = initial;
                Min = min;
                Max = max;
            }
        }

        // The reserved variables every XACT project has.
        private static readonly Variable[] s_variables =
        {
            new Variable("NumCueInstances", 0x0F, 0.0f, 0.0f, 1024.0f),
            new Variable("AttackTime", 0x0D, 0.0f, 0.0f, 15000.0f),
            new Variable("ReleaseTime", 0x0D, 0.0f, 0.0f, 15000.0f),
            new Variable("OrientationAngle", 0x0D, 0.0f, -180.0f, 180.0f),
            new Variable("DopplerPitchScalar", 0x0D, 1.0f, 0.0f, 4.0f),
            new Variable("SpeedOfSound", 0x09, 343.5f, 0.0f, 1000000.0f),
            new Variable("Distance", 0x0D, 0.0f, 0.0f, 1000000.0f),
        };

        public static byte[] Build()
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);

            writer.Write(Magic);
            writer.Write(ToolVersion);
            writer.Write(FormatVersion);
            writer.Write((ushort)0); // crc, not checked by MonoGame
            writer.Write(0u); // last modified, low
            writer.Write(0u); // last modified, high
            writer.Write((byte)3); // platform, not read by MonoGame

            writer.Write((ushort)s_categoryNames.Length);
            writer.Write((ushort)s_variables.Length);
            writer.Write((ushort)0); // unknown
            writer.Write((ushort)0); // unknown
            writer.Write((ushort)0); // RPC curves
            writer.Write((ushort)0); // DSP presets
            writer.Write((ushort)0); // DSP parameters

            long categoriesField = XactBinary.WritePlaceholder(writer);
            long variablesField = XactBinary.WritePlaceholder(writer);
            XactBinary.WritePlaceholder(writer); // unknown table, not read
            XactBinary.WritePlaceholder(writer); // category name index, not read
            XactBinary.WritePlaceholder(writer); // unknown table, not read
            XactBinary.WritePlaceholder(writer); // variable name index, not read
            long categoryNamesField = XactBinary.WritePlaceholder(writer);
            long variableNamesField = XactBinary.WritePlaceholder(writer);
            XactBinary.WritePlaceholder(writer); // RPC curves, none
            XactBinary.WritePlaceholder(writer); // DSP presets, none
            XactBinary.WritePlaceholder(writer); // DSP parameters, none

            XactBinary.PatchWithCurrentPosition(writer, categoriesField);
            for (int i = 0; i < s_categoryNames.Length; i++)
            {
                writer.Write((byte)0xFF); // max instances, 0xFF = no limit
                writer.Write((ushort)0); // fade in, ms
                writer.Write((ushort)0); // fade out, ms
                writer.Write((byte)0); // crossfade type and max instance behavior
                writer.Write(i == CategoryGlobal ? (ushort)0xFFFF : CategoryGlobal); // parent category
                writer.Write(XactBinary.VolumeZeroDecibels);
                byte visibility = 0x02; // public
                if (i == CategoryMusic)
                {
                    visibility |= 0x01; // background music
                }
                writer.Write(visibility);
            }

            XactBinary.PatchWithCurrentPosition(writer, variablesField);
            foreach (Variable variable in s_variables)
            {
                writer.Write(variable.Flags);
                writer.Write(variable.Initial);
                writer.Write(variable.Min);
                writer.Write(variable.Max);
            }

            XactBinary.PatchWithCurrentPosition(writer, categoryNamesField);
            foreach (string name in s_categoryNames)
            {
                XactBinary.WriteNullTerminated(writer, name);
            }

            XactBinary.PatchWithCurrentPosition(writer, variableNamesField);
            foreach (Variable variable in s_variables)
            {
                XactBinary.WriteNullTerminated(writer, variable.Name);
            }

            writer.Flush();
            return stream.ToArray();
        }
    }
}
