// Stand-in for XACT's build tool (the real one is a Windows program not available here).
// Writes an in-memory (not streaming) wave bank (.xwb) with only what MonoGame's WaveBank
// reads: the header with its five segments, the bank data, one 24-byte metadata entry per
// wave and the wave data. Every wave is 0.1 s of silent 16-bit mono PCM at 22050 Hz.

using System.IO;

namespace XactTool
{
    public static class WaveBankWriter
    {
        private const uint Magic = 0x444E4257; // "WBND"
        private const uint ContentVersion = 46;
        private const uint HeaderVersion = 44;
        private const int NameLength = 64;
        private const int MetaDataElementSize = 24;
        private const int Alignment = 4;

        private const int Channels = 1;
        private const int SampleRate = 22050;
        private const int BlockAlign = 2 * Channels;
        private const int SampleCount = SampleRate / 10;

        public static byte[] Build(string waveBankName, int waveCount)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);

            int waveLength = SampleCount * BlockAlign;
            int alignedWaveLength = (waveLength + Alignment - 1) / Alignment * Alignment;

            // Segments in file order: bank data, entry metadata, seek tables, entry names, wave data.
            int bankDataOffset = 4 + 4 + 4 + 5 * 8;
            int bankDataLength = 4 + 4 + NameLength + 4 + 4 + 4 + 4 + 8;
            int metaDataOffset = bankDataOffset + bankDataLength;
            int metaDataLength = waveCount * MetaDataElementSize;
            int waveDataOffset = metaDataOffset + metaDataLength;
            int waveDataLength = waveCount * alignedWaveLength;

            writer.Write(Magic);
            writer.Write(ContentVersion);
            writer.Write(HeaderVersion);
            WriteSegment(writer, bankDataOffset, bankDataLength);
            WriteSegment(writer, metaDataOffset, metaDataLength);
            WriteSegment(writer, waveDataOffset, 0); // seek tables, none
            WriteSegment(writer, 0, 0); // entry names, none
            WriteSegment(writer, waveDataOffset, waveDataLength);

            writer.Write(0); // flags: in-memory bank, no entry names, not compact
            writer.Write(waveCount);
            XactBinary.WriteFixedString(writer, waveBankName, NameLength);
            writer.Write(MetaDataElementSize);
            writer.Write(0); // entry name element size, no names
            writer.Write(Alignment);
            writer.Write(0); // compact format, unused
            writer.Write(0L); // build time

            // Mini format: bits 0-1 codec (0 = PCM), 2-4 channels, 5-22 sample rate,
            // 23-30 block align, 31 bits per sample (1 = 16-bit).
            uint format = 0u
                | ((uint)Channels << 2)
                | ((uint)SampleRate << 5)
                | ((uint)BlockAlign << 23)
                | (1u << 31);

            for (int i = 0; i < waveCount; i++)
            {
                writer.Write((uint)SampleCount << 4); // duration in samples, flags in the low 4 bits
                writer.Write(format);
                writer.Write(i * alignedWaveLength); // offset in the wave data segment
                writer.Write(waveLength);
                writer.Write(0); // loop start
                writer.Write(0); // loop length
            }

            writer.Write(new byte[waveDataLength]); // silence, including alignment padding

            writer.Flush();
            return stream.ToArray();
        }

        private static void WriteSegment(BinaryWriter writer, int offset, int length)
        {
            writer.Write(offset);
            writer.Write(length);
        }
    }
}
