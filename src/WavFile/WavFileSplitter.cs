/*
 * Splits a WAV file into one mono WAV per channel, treating every sample as two bytes.
 * SplitWavFile first walks the RIFF chunks to take the channel count and sample rate from "fmt "
 * and the raw bytes from "data". It then copies each channel's samples out of the interleaved
 * frames into a new buffer and writes that buffer under a fixed 44-byte header. After each file it
 * reports progress through the callback given to the constructor. Cancellation is checked once per
 * channel, so files already written for earlier channels stay on disk when it fires.
 */
using System;
using System.IO;
using System.Threading;

namespace WavFile
{
    public class WavFileSplitter
    {
        private readonly Action<double> progress;

        public WavFileSplitter(Action<double> progress)
        {
            this.progress = progress;
        }

        public void SplitWavFile(string sourceFileName, string outputPath, CancellationToken token)
        {
            int channels = 0;
            int sampleRate = 0;
            byte[] data;
            using (var reader = new BinaryReader(File.OpenRead(sourceFileName)))
            {
                // Skips the 12-byte RIFF/WAVE header; each chunk that follows is a 4-character id
                // and a 32-bit little-endian size.
                reader.BaseStream.Position = 12;
                while (true)
                {
                    string id = new string(reader.ReadChars(4));
                    int size = reader.ReadInt32();
                    if (id == "data")
                    {
                        data = reader.ReadBytes(size);
                        break;
                    }
                    // Chunk bodies are padded to an even length, so a 5-byte chunk moves the
                    // position 6 bytes past its size field.
                    long next = reader.BaseStream.Position + size + (size & 1);
                    if (id == "fmt ")
                    {
                        reader.ReadInt16();
                        channels = reader.ReadInt16();
                        sampleRate = reader.ReadInt32();
                    }
                    reader.BaseStream.Position = next;
                }
            }

            // One frame holds one 2-byte sample per channel, so 8000 data bytes in stereo give
            // 8000 / 4 = 2000 frames.
            int frames = data.Length / (2 * channels);
            for (int channel = 0; channel < channels; channel++)
            {
                token.ThrowIfCancellationRequested();
                var samples = new byte[frames * 2];
                for (int i = 0; i < frames; i++)
                {
                    samples[i * 2] = data[(i * channels + channel) * 2];
                    samples[i * 2 + 1] = data[(i * channels + channel) * 2 + 1];
                }

                // outputPath is joined to the name by plain concatenation, so it needs its own
                // trailing separator; channel 0 of "voice.wav" becomes "voice.CH01.wav".
                using (var writer = new BinaryWriter(File.Create(outputPath + Path.GetFileNameWithoutExtension(sourceFileName) + ".CH" + (channel + 1).ToString("00") + ".wav")))
                {
                    writer.Write("RIFF".ToCharArray());
                    writer.Write(36 + samples.Length);
                    writer.Write("WAVEfmt ".ToCharArray());
                    writer.Write(16);
                    writer.Write((short)1);
                    writer.Write((short)1);
                    writer.Write(sampleRate);
                    // The output is mono 16-bit, so the byte rate is sampleRate * 2 and the block
                    // align is 2.
                    writer.Write(sampleRate * 2);
                    writer.Write((short)2);
                    writer.Write((short)16);
                    writer.Write("data".ToCharArray());
                    writer.Write(samples.Length);
                    writer.Write(samples);
                }

                // With two channels this reports 50 after the first file and 100 after the second.
                progress((channel + 1) * 100.0 / channels);
            }
        }
    }
}
