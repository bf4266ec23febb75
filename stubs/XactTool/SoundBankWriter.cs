// Stand-in for XACT's build tool (the real one is a Windows program not available here).
// Writes a sound bank (.xsb) with only what MonoGame's SoundBank reads: the header,
// the name of its one wave bank, one simple cue per name and one simple sound per cue
// (category "Default", 0 dB, no pitch, playing wave i of the wave bank), and the cue names.
// There are no complex cues, variations, RPCs, DSPs or cue name hash tables.

using System.IO;
using System.Text;

namespace XactTool
{
    public static class SoundBankWriter
    {
        private const uint Magic = 0x4B424453; // "SDBK"
        private const ushort ToolVersion = 46;
        private const ushort FormatVersion = 43;
        private const int NameLength = 64;
        private const ushort SimpleSoundLength = 12;

        public static byte[] Build(string soundBankName, string waveBankName, string[] cueNames)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);

            int cueNameTableLength = 0;
            foreach (string name in cueNames)
            {
                cueNameTableLength += Encoding.UTF8.GetByteCount(name) + 1;
            }

            writer.Write(Magic);
            writer.Write(ToolVersion);
            writer.Write(FormatVersion);
            writer.Write((ushort)0); // crc, not checked by MonoGame
            writer.Write(0u); // last modified, low
            writer.Write(0u); // last modified, high
            writer.Write((byte)1); // platform, not read by MonoGame

            writer.Write((ushort)cueNames.Length); // simple cues
            writer.Write((ushort)0); // complex cues
            writer.Write((ushort)0); // unknown
            writer.Write((ushort)0); // cue name hash table entries, none
            writer.Write((byte)1); // wave banks
            writer.Write((ushort)cueNames.Length); // sounds
            writer.Write((ushort)cueNameTableLength);
            writer.Write((ushort)0); // unknown

            long simpleCuesField = XactBinary.WritePlaceholder(writer);
            XactBinary.WritePlaceholder(writer); // complex cues, none
            long cueNamesField = XactBinary.WritePlaceholder(writer);
            XactBinary.WritePlaceholder(writer); // unknown
            XactBinary.WritePlaceholder(writer); // variation tables, none
            XactBinary.WritePlaceholder(writer); // unknown
            long waveBankNamesField = XactBinary.WritePlaceholder(writer);
            XactBinary.WritePlaceholder(writer); // cue name hash table, none
            XactBinary.WritePlaceholder(writer); // cue name hash values, none
            long soundsField = XactBinary.WritePlaceholder(writer);

            XactBinary.WriteFixedString(writer, soundBankName, NameLength);

            XactBinary.PatchWithCurrentPosition(writer, waveBankNamesField);
            XactBinary.WriteFixedString(writer, waveBankName, NameLength);

            XactBinary.PatchWithCurrentPosition(writer, soundsField);
            long soundsStart = stream.Position;
            for (int i = 0; i < cueNames.Length; i++)
            {
                writer.Write((byte)0); // flags: simple sound, no RPCs, no DSPs
                writer.Write(GlobalSettingsWriter.CategoryDefault);
                writer.Write(XactBinary.VolumeZeroDecibels);
                writer.Write((short)0); // pitch
                writer.Write((byte)0); // priority
                writer.Write(SimpleSoundLength); // entry length, not read by MonoGame
                writer.Write((ushort)i); // track (wave) index in the wave bank
                writer.Write((byte)0); // wave bank index
            }

            XactBinary.PatchWithCurrentPosition(writer, simpleCuesField);
            for (int i = 0; i < cueNames.Length; i++)
            {
                writer.Write((byte)0x04); // flags, not read by MonoGame
                writer.Write((uint)(soundsStart + i * SimpleSoundLength));
            }

            XactBinary.PatchWithCurrentPosition(writer, cueNamesField);
            foreach (string name in cueNames)
            {
                XactBinary.WriteNullTerminated(writer, name);
            }

            writer.Flush();
            return stream.ToArray();
        }
    }
}
