// Stand-in for the WavUtility helper: reads a RIFF/WAVE file (PCM 8, 16, 24 or 32 bit, or 32-bit float) into an
// AudioClip's samples.
using System;
using System.Text;
using UnityEngine;

public static class WavUtility
{
    /// <summary>
    /// The clip of a WAV file's bytes: its channels, rate and samples (interleaved, -1..1), put in from
    /// sample frame offsetSamples on. Throws for bytes that are not a WAV file or a format other than PCM or float.
    /// </summary>
    public static AudioClip ToAudioClip(byte[] fileBytes, int offsetSamples = 0, string name = "wav")
    {
        if (fileBytes == null || fileBytes.Length < 12 || Encoding.ASCII.GetString(fileBytes, 0, 4) != "RIFF" || Encoding.ASCII.GetString(fileBytes, 8, 4) != "WAVE")
            throw new ArgumentException("Not a WAV file: " + name);

        int format = 0, channels = 0, frequency = 0, bits = 0;
        int dataStart = -1, dataSize = 0;
        int pos = 12;
        while (pos + 8 <= fileBytes.Length)
        {
            string id = Encoding.ASCII.GetString(fileBytes, pos, 4);
            int size = BitConverter.ToInt32(fileBytes, pos + 4);
            int body = pos + 8;
            if (id == "fmt ")
            {
                format = BitConverter.ToUInt16(fileBytes, body);
                channels = BitConverter.ToUInt16(fileBytes, body + 2);
                frequency = BitConverter.ToInt32(fileBytes, body + 4);
                bits = BitConverter.ToUInt16(fileBytes, body + 14);
                // WAVE_FORMAT_EXTENSIBLE keeps the real format code at the start of its sub-format GUID.
                if (format == 0xFFFE && size >= 26)
                    format = BitConverter.ToUInt16(fileBytes, body + 24);
            }
            else if (id == "data")
            {
                dataStart = body;
                dataSize = Math.Min(size, fileBytes.Length - body);
                break;
            }
            // Chunks are padded to an even size.
            pos = body + size + (size & 1);
        }
        if (channels <= 0 || dataStart < 0)
            throw new ArgumentException("WAV file without format or data chunk: " + name);
        if (!(format == 1 && (bits == 8 || bits == 16 || bits == 24 || bits == 32)) && !(format == 3 && bits == 32))
            throw new NotSupportedException("WAV format " + format + " with " + bits + " bits is not supported: " + name);

        int bytesPerSample = bits / 8;
        int count = dataSize / bytesPerSample;
        count -= count % channels;
        float[] samples = new float[count];
        for (int i = 0; i < count; i++)
        {
            int at = dataStart + i * bytesPerSample;
            switch (bits)
            {
                case 8:
                    samples[i] = (fileBytes[at] - 128) / 128f;
                    break;
                case 16:
                    samples[i] = BitConverter.ToInt16(fileBytes, at) / 32768f;
                    break;
                case 24:
                    samples[i] = ((fileBytes[at] << 8 | fileBytes[at + 1] << 16 | fileBytes[at + 2] << 24) >> 8) / 8388608f;
                    break;
                default:
                    samples[i] = format == 3 ? BitConverter.ToSingle(fileBytes, at) : BitConverter.ToInt32(fileBytes, at) / 2147483648f;
                    break;
            }
        }

        AudioClip clip = AudioClip.Create(name, count / channels + offsetSamples, channels, frequency, false);
        clip.SetData(samples, offsetSamples);
        return clip;
    }
}
