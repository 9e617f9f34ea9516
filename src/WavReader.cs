/*
 * Load reads the whole file into memory, checks the RIFF and WAVE tags, then walks the chunks from
 * byte 12, keeping the fields of the latest fmt chunk until a data chunk follows one. ReadSamples
 * turns that chunk into floats interleaved by channel: integer samples become values from -1 up to
 * just under 1, and 32-bit float samples are copied as they are. Load then puts the floats into a
 * non-streamed clip. A data chunk met before a usable fmt chunk is skipped, and an unsupported
 * format or a missing data chunk gives null.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Reads a PCM wave file (8, 16, 24 or 32 bit integer, or 32 bit float) into an AudioClip named
/// after the file. Other files give null.
/// </summary>
public static class WavReader
{
    public static AudioClip Load(string path)
    {
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
        {
            return null;
        }
        byte[] bytes = File.ReadAllBytes(path);
        if (bytes.Length < 12 || ReadTag(bytes, 0) != "RIFF" || ReadTag(bytes, 8) != "WAVE")
        {
            return null;
        }
        int format = 0, channels = 0, frequency = 0, bits = 0;
        int offset = 12;
        while (offset + 8 <= bytes.Length)
        {
            string tag = ReadTag(bytes, offset);
            int size = BitConverter.ToInt32(bytes, offset + 4);
            int body = offset + 8;
            // A negative or overlong size is cut down to the bytes left, so a truncated file still
            // gives what it holds: a data chunk whose body starts at 44 and declares 1000 bytes,
            // in a 500-byte file, reads 456.
            if (size < 0 || body + size > bytes.Length)
            {
                size = bytes.Length - body;
            }
            if (tag == "fmt " && size >= 16)
            {
                format = BitConverter.ToInt16(bytes, body);
                channels = BitConverter.ToInt16(bytes, body + 2);
                frequency = BitConverter.ToInt32(bytes, body + 4);
                // Bits per sample sits at offset 14 of the fmt body, after the byte rate and block
                // align, which is why the fmt chunk must hold at least 16 bytes.
                bits = BitConverter.ToInt16(bytes, body + 14);
            }
            else if (tag == "data" && channels > 0 && frequency > 0 && bits > 0)
            {
                float[] samples = ReadSamples(bytes, body, size, format, bits);
                if (samples == null)
                {
                    return null;
                }
                // The clip length is in frames, which are samples over channels: 1000 stereo
                // samples make 500 frames.
                AudioClip clip = AudioClip.Create(Path.GetFileName(path), samples.Length / channels, channels, frequency, false);
                clip.SetData(samples, 0);
                return clip;
            }
            // Chunks are padded to an even size.
            offset = body + size + (size & 1);
        }
        return null;
    }

    private static string ReadTag(byte[] bytes, int offset)
    {
        return offset + 4 <= bytes.Length ? System.Text.Encoding.ASCII.GetString(bytes, offset, 4) : string.Empty;
    }

    private static float[] ReadSamples(byte[] bytes, int start, int size, int format, int bits)
    {
        const int PcmFormat = 1;
        const int FloatFormat = 3;
        int bytesPerSample = bits / 8;
        if (bytesPerSample == 0 || (format != PcmFormat && format != FloatFormat))
        {
            return null;
        }
        // A trailing partial sample is dropped: 7 bytes of 16-bit data give 3 samples.
        int count = size / bytesPerSample;
        float[] samples = new float[count];
        for (int i = 0; i < count; i++)
        {
            int p = start + i * bytesPerSample;
            if (format == FloatFormat && bits == 32)
            {
                samples[i] = BitConverter.ToSingle(bytes, p);
                continue;
            }
            switch (bits)
            {
                case 8:
                    // 8-bit data is unsigned and centred on 128: 0 gives -1, 128 gives 0 and 255
                    // gives about 0.992.
                    samples[i] = (bytes[p] - 128) / 128f;
                    break;
                case 16:
                    samples[i] = BitConverter.ToInt16(bytes, p) / 32768f;
                    break;
                case 24:
                    // The three little-endian bytes go into the top 24 bits, and the arithmetic
                    // shift right by 8 brings them back down with their sign: bytes 00 00 80 give
                    // -8388608, so -1.
                    samples[i] = ((bytes[p] << 8 | bytes[p + 1] << 16 | bytes[p + 2] << 24) >> 8) / 8388608f;
                    break;
                case 32:
                    samples[i] = BitConverter.ToInt32(bytes, p) / 2147483648f;
                    break;
                default:
                    return null;
            }
        }
        return samples;
    }
}
