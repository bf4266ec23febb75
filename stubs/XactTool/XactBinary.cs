// Stand-in for XACT's build tool (the real one is a Windows program not available here).
// Small helpers shared by the writers, which write only what MonoGame's XACT readers need.
// All XACT files are little-endian, which is what BinaryWriter writes.

using System;
using System.IO;
using System.Text;

namespace XactTool
{
    public static class XactBinary
    {
        /// <summary>Value XACT stores for the offset of a table that is not present.</summary>
        public const uint NoTable = 0xFFFFFFFF;

        /// <summary>Writes a placeholder offset and returns where it is, for Patch.</summary>
        public static long WritePlaceholder(BinaryWriter writer)
        {
            long fieldPosition = writer.BaseStream.Position;
            writer.Write(NoTable);
            return fieldPosition;
        }

        /// <summary>Stores the current write position into the placeholder at fieldPosition.</summary>
        public static void PatchWithCurrentPosition(BinaryWriter writer, long fieldPosition)
        {
            long current = writer.BaseStream.Position;
            writer.BaseStream.Seek(fieldPosition, SeekOrigin.Begin);
            writer.Write((uint)current);
            writer.BaseStream.Seek(current, SeekOrigin.Begin);
        }

        /// <summary>Writes a string zero-padded to a fixed byte length (bank names are 64 bytes).</summary>
        public static void WriteFixedString(BinaryWriter writer, string text, int length)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            if (bytes.Length >= length)
            {
                throw new ArgumentException("'" + text + "' is longer than " + (length - 1) + " bytes");
            }
            writer.Write(bytes);
            writer.Write(new byte[length - bytes.Length]);
        }

        /// <summary>Writes a string followed by a zero byte.</summary>
        public static void WriteNullTerminated(BinaryWriter writer, string text)
        {
            writer.Write(Encoding.UTF8.GetBytes(text));
            writer.Write((byte)0);
        }

        /// <summary>Volume byte for 0 dB (XACT stores volumes on a non-linear byte scale).</summary>
        public const byte VolumeZeroDecibels = 0xB4;
    }
}
