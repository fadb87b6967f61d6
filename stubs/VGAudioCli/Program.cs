// Stands in for VGAudioCli: "VGAudioCli.exe <in>.wav <out>" re-writes a PCM .wav as 16-bit PCM (<out>.wav),
// or encodes a mono one to big-endian Nintendo DSP-ADPCM (<out>.dsp), the two calls the converter makes.
using System;
using System.IO;

namespace VGAudioCli
{
	class Program
	{
		/// <summary>
		/// This stub uses one fixed table of coefficient pairs for every file, whereas VGAudio
		/// derives the DSP-ADPCM coefficients from the audio being encoded.
		/// </summary>
		static readonly short[] coefficients = { 0, 0, 2048, 0, 4096, -2048, 3072, -1024, 3584, -1536, 1024, 0, 3840, -1920, 2560, -512 };

		static int Main(string[] args)
		{
			try
			{
				int channels, sampleRate;
				short[] samples = ReadWav(args[0], out channels, out sampleRate);

				// Any output extension other than .dsp is written as WAV here, whereas VGAudioCli
				// picks among its many formats by the file extension.
				if (Path.GetExtension(args[1]) == ".dsp")
				{
					if (channels != 1)
						throw new NotSupportedException("a .dsp is made from a mono wav only");
					WriteDsp(args[1], samples, sampleRate);
				}
				else
				{
					WriteWav(args[1], samples, channels, sampleRate);
				}
				return 0;
			}
			catch (Exception e)
			{
				Console.WriteLine("VGAudioCli: " + e.Message);
				return 1;
			}
		}

		static short[] ReadWav(string fileName, out int channels, out int sampleRate)
		{
			channels = 0;
			sampleRate = 0;
			int bits = 16;
			using (BinaryReader reader = new BinaryReader(File.OpenRead(fileName)))
			{
				reader.BaseStream.Position = 12;
				while (true)
				{
					string id = new string(reader.ReadChars(4));
					int size = reader.ReadInt32();
					if (id == "data")
					{
						byte[] data = reader.ReadBytes(size);
						int bytesPerSample = bits / 8;
						short[] samples = new short[data.Length / bytesPerSample];
						for (int i = 0; i < samples.Length; i++)
							samples[i] = bits == 8 ? (short)((data[i] - 128) << 8) : BitConverter.ToInt16(data, i * bytesPerSample + bytesPerSample - 2);
						return samples;
					}
					long next = reader.BaseStream.Position + size + (size & 1);
					if (id == "fmt ")
					{
						reader.ReadInt16();
						channels = reader.ReadInt16();
						sampleRate = reader.ReadInt32();
						reader.BaseStream.Position += 6;
						bits = reader.ReadInt16();
					}
					reader.BaseStream.Position = next;
				}
			}
		}

		static void WriteWav(string fileName, short[] samples, int channels, int sampleRate)
		{
			using (BinaryWriter writer = new BinaryWriter(File.Create(fileName)))
			{
				writer.Write("RIFF".ToCharArray());
				writer.Write(36 + samples.Length * 2);
				writer.Write("WAVEfmt ".ToCharArray());
				writer.Write(16);
				writer.Write((short)1);
				writer.Write((short)channels);
				writer.Write(sampleRate);
				writer.Write(sampleRate * channels * 2);
				writer.Write((short)(channels * 2));
				writer.Write((short)16);
				writer.Write("data".ToCharArray());
				writer.Write(samples.Length * 2);
				foreach (short sample in samples)
					writer.Write(sample);
			}
		}

		static void WriteDsp(string fileName, short[] samples, int sampleRate)
		{
			int frames = (samples.Length + 13) / 14;
			int nibbles = samples.Length / 14 * 16 + (samples.Length % 14 > 0 ? samples.Length % 14 + 2 : 0);
			byte[] data = new byte[frames * 8];
			int hist1 = 0, hist2 = 0;

			for (int frame = 0; frame < frames; frame++)
			{
				long bestError = long.MaxValue;
				int bestHist1 = 0, bestHist2 = 0;
				for (int predictor = 0; predictor < 8; predictor++)
				{
					for (int scale = 0; scale <= 12; scale++)
					{
						byte[] encoded = new byte[8];
						encoded[0] = (byte)(predictor << 4 | scale);
						int h1 = hist1, h2 = hist2;
						long error = 0;
						for (int i = 0; i < 14 && frame * 14 + i < samples.Length; i++)
						{
							int sample = samples[frame * 14 + i];
							int prediction = coefficients[predictor * 2] * h1 + coefficients[predictor * 2 + 1] * h2 + 1024;
							int nibble = (int)Math.Max(-8, Math.Min(7, Math.Round(((sample << 11) - prediction + 1024) / (double)(2048 << scale))));
							int decoded = Math.Max(short.MinValue, Math.Min(short.MaxValue, (((nibble << scale) << 11) + prediction) >> 11));
							error += (long)(decoded - sample) * (decoded - sample);
							h2 = h1;
							h1 = decoded;
							encoded[1 + i / 2] |= (byte)((nibble & 15) << (i % 2 == 0 ? 4 : 0));
						}
						if (error < bestError)
						{
							bestError = error;
							bestHist1 = h1;
							bestHist2 = h2;
							Array.Copy(encoded, 0, data, frame * 8, 8);
						}
					}
				}
				hist1 = bestHist1;
				hist2 = bestHist2;
			}

			byte[] header = new byte[0x60];
			void Put(int offset, int value, int count)
			{
				for (int i = 0; i < count; i++)
					header[offset + i] = (byte)(value >> (8 * (count - 1 - i)));
			}
			Put(0x00, samples.Length, 4);
			Put(0x04, nibbles, 4);
			Put(0x08, sampleRate, 4);
			Put(0x10, 2, 4);
			Put(0x14, nibbles - 1, 4);
			Put(0x18, 2, 4);
			for (int i = 0; i < 16; i++)
				Put(0x1C + i * 2, coefficients[i], 2);
			Put(0x3E, frames > 0 ? data[0] : 0, 2);

			using (FileStream stream = File.Create(fileName))
			{
				stream.Write(header, 0, header.Length);
				stream.Write(data, 0, data.Length);
			}
		}
	}
}
