using System;

namespace AlbeMex.Utils;

public static class AudioHelper
{
    /// <summary>
    /// Interleaves two mono 16-bit buffers into one stereo buffer: the input (microphone) on the left, the output
    /// (what the machine plays) on the right. The shorter buffer is padded with silence.
    /// </summary>
    public static byte[] MixChannels(byte[] input, byte[] output)
    {
        // Example: 6 input bytes and 4 output bytes give 3 frames, 12 bytes. The third frame's
        // right channel stays zero. An odd trailing byte is dropped.
        int samples = Math.Max(input.Length, output.Length) / 2;
        var stereo = new byte[samples * 4];
        for (int i = 0; i < samples; i++)
        {
            if (i * 2 + 1 < input.Length)
            {
                stereo[i * 4] = input[i * 2];
                stereo[i * 4 + 1] = input[i * 2 + 1];
            }

            if (i * 2 + 1 < output.Length)
            {
                stereo[i * 4 + 2] = output[i * 2];
                stereo[i * 4 + 3] = output[i * 2 + 1];
            }
        }

        return stereo;
    }
}
