/*
 * Converts PCM audio between sample rates and channel counts through an FFmpeg software-resampling
 * context, and the output is always signed 16-bit. The constructor configures and initializes the
 * context once. Each Resample call runs swr_convert into one native output buffer owned by the
 * instance and returns a managed copy, so calls on one instance must not overlap. The finalizer
 * releases the context.
 */
using System;
using System.Runtime.InteropServices;
using FFmpeg.AutoGen;
using AlbeMex.Utils;
using static FFmpeg.AutoGen.ffmpeg;

namespace AlbeMex.Domain.Audio.Resampler
{
    public class FFmpegAudioResampler
    {
        /// <summary>
        /// Output samples per channel that swr_convert may write in one call; with two 16-bit
        /// output channels this fills the 192000-byte buffer exactly (48000 × 2 × 2).
        /// </summary>
        private const int OUT_SAMPLE_CAPACITY = 48000;
        private readonly unsafe SwrContext* _swrContext;
        private readonly int _inChannels;
        private readonly int _outChannels;
        private readonly int _bytesPerSample;
        private readonly IntPtr _outBuffer = Marshal.AllocHGlobal(192000);

        public unsafe FFmpegAudioResampler(int inSampleRate, int inChannels, int outSampleRate, int outChannels,
            AVSampleFormat sampleFormat = AVSampleFormat.AV_SAMPLE_FMT_S16)
        {
            _inChannels = inChannels;
            _outChannels = outChannels;
            // Only the channel count is given; the order is left unspecified, so channels are
            // matched by position alone.
            var sourceChLayout = new AVChannelLayout() { order = AVChannelOrder.AV_CHANNEL_ORDER_UNSPEC, nb_channels = inChannels };
            var pSourceChLayout = Marshal.AllocHGlobal(Marshal.SizeOf(sourceChLayout));
            Marshal.StructureToPtr(sourceChLayout, pSourceChLayout, false);

            var destChLayout = new AVChannelLayout()
                { order = AVChannelOrder.AV_CHANNEL_ORDER_UNSPEC, nb_channels = outChannels };
            var pDestChLayout = Marshal.AllocHGlobal(Marshal.SizeOf(destChLayout));
            Marshal.StructureToPtr(destChLayout, pDestChLayout, false);

            _swrContext = swr_alloc();
            fixed (SwrContext** pSwrContext = &_swrContext)
            {
                FFmpegHelper.ThrowExceptionIfError(swr_alloc_set_opts2(pSwrContext,
                    (AVChannelLayout*)pDestChLayout,
                    AVSampleFormat.AV_SAMPLE_FMT_S16,
                    outSampleRate, (AVChannelLayout*)pSourceChLayout, sampleFormat,
                    inSampleRate, 0, null));
                FFmpegHelper.ThrowExceptionIfError(swr_init(_swrContext));
            }

            // Bytes per sample of the input format, used to turn an input byte count into a sample
            // count.
            _bytesPerSample = av_get_bytes_per_sample(sampleFormat);
        }

        unsafe ~FFmpegAudioResampler()
        {
            fixed (SwrContext** pSwrContext = &_swrContext)
            {
                swr_free(pSwrContext);
            }
        }

        /// <summary>
        /// Resamples interleaved PCM in the input sample format.
        /// </summary>
        internal unsafe byte[] Resample(byte[] input)
        {
            fixed (byte* data = input)
            {
                var planes = data;
                // A single plane pointer describes interleaved data; e.g. 1920 bytes of mono S16
                // give 1920 / (2 × 1) = 960 input samples.
                return Resample(&planes, input.Length / (_bytesPerSample * _inChannels));
            }
        }

        internal unsafe byte[] Resample(byte** extendedData, int inSamples)
        {
            var tempOutBuffer = (byte*)_outBuffer;
            // swr_convert returns the samples written per channel, or a negative error code, which
            // is checked before the value is used as a count.
            var outSamples = swr_convert(_swrContext,
                &tempOutBuffer, OUT_SAMPLE_CAPACITY, extendedData, inSamples);
            FFmpegHelper.ThrowExceptionIfError(outSamples);
            // Two bytes per sample because the context always outputs AV_SAMPLE_FMT_S16; e.g. 960
            // stereo samples give 3840 bytes.
            var outBufferByteSize = 2 * outSamples * _outChannels;
            var res = new byte[outBufferByteSize];
            Marshal.Copy(_outBuffer, res, 0, outBufferByteSize);
            return res;
        }
    }
}
