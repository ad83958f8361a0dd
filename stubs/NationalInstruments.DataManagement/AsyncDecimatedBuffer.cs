// Stands in for the host framework's live graph buffer (NationalInstruments.Controls.AsyncDecimatedBuffer, with its points in
// NationalInstruments.DataManagement.Design):
// the latest samples of each channel of a live graph, up to its capacity, and, for each graph it feeds (one range
// mapper and screen size each), the samples appended, thinned to what the graph's width can show, queued as batches
// (an empty batch when the buffer is reset). The host decimates on a worker thread; this one does it as data comes.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using NationalInstruments.Composition;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Data;

namespace NationalInstruments.DataManagement.Design
{
    /// <summary>The points of one channel for one graph: times in seconds from the buffer's start, and values.</summary>
    public sealed class WaveformBufferInfo
    {
        public WaveformBufferInfo(PrecisionDateTime initialTimestamp, DataBuffer<double> indexBuffer, DataBuffer<double> valueBuffer)
        {
            InitialTimestamp = initialTimestamp;
            IndexBuffer = indexBuffer;
            ValueBuffer = valueBuffer;
        }

        public PrecisionDateTime InitialTimestamp { get; }

        public DataBuffer<double> IndexBuffer { get; }

        public DataBuffer<double> ValueBuffer { get; }
    }
}

namespace NationalInstruments.Controls
{
    using NationalInstruments.DataManagement.Design;

    public class AsyncDecimatedBuffer : IDisposable
    {
        private readonly List<List<AnalogWaveform<double>>> blocks = new List<List<AnalogWaveform<double>>>();
        private readonly List<double> channelSeconds = new List<double>();
        private IList<IRangeDataMapper> rangeMappers;
        private IList<Size> screenSizes;
        private int sampleCapacity;
        private PrecisionDateTime? startTime;

        public AsyncDecimatedBuffer(int sampleCapacity, Size screenSize, IList<IRangeDataMapper> rangeMappers, ICompositionHost host)
        {
            this.sampleCapacity = sampleCapacity;
            this.rangeMappers = rangeMappers;
            screenSizes = new List<Size> { screenSize };
        }

        public event EventHandler DataChanged;

        /// <summary>The number of channels held.</summary>
        public int Count => blocks.Count;

        /// <summary>Batches of decimated points: one list per graph, each with one entry per channel.</summary>
        public BlockingCollection<IList<IList<WaveformBufferInfo>>> DecimatedData { get; } = new BlockingCollection<IList<IList<WaveformBufferInfo>>>();

        /// <summary>Appends a block of samples, one waveform per channel (a new channel count starts over).</summary>
        public void Append(IList<AnalogWaveform<double>> data)
        {
            if (data.Count != blocks.Count)
            {
                Clear(data.Count);
            }
            startTime ??= data[0].PrecisionTiming?.StartTime ?? PrecisionDateTime.Now;
            var batch = rangeMappers.Select(_ => (IList<WaveformBufferInfo>)new List<WaveformBufferInfo>()).ToList();
            for (var channel = 0; channel < data.Count; channel++)
            {
                var waveform = data[channel];
                var interval = waveform.PrecisionTiming?.SampleInterval.TotalSeconds ?? 0;
                var start = channelSeconds[channel];
                var samples = waveform.GetRawData();
                var kept = AnalogWaveform<double>.FromArray1D(samples);
                kept.ChannelName = waveform.ChannelName;
                kept.PrecisionTiming = PrecisionWaveformTiming.CreateWithRegularInterval(PrecisionTimeSpan.FromSeconds(interval), startTime.Value + PrecisionTimeSpan.FromSeconds(start));
                blocks[channel].Add(kept);
                while (blocks[channel].Count > 1 && blocks[channel].Sum(block => block.SampleCount) - blocks[channel][0].SampleCount >= sampleCapacity)
                {
                    blocks[channel].RemoveAt(0);
                }
                channelSeconds[channel] = start + samples.Length * interval;

                var maxSizes = GetDecimatedDataMaxSizes();
                for (var graph = 0; graph < batch.Count; graph++)
                {
                    var stride = Math.Max(1, (int)Math.Ceiling(samples.Length / (double)Math.Max(1, maxSizes[graph])));
                    var picked = Enumerable.Range(0, samples.Length).Where(i => i % stride == 0).ToList();
                    batch[graph].Add(new WaveformBufferInfo(
                        startTime.Value,
                        new DataBuffer<double>(picked.Select(i => start + i * interval)),
                        new DataBuffer<double>(picked.Select(i => samples[i]))));
                }
            }
            DecimatedData.Add(batch);
            DataChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Empties the buffer with a new capacity and graphs.</summary>
        public void ResetBuffer(int sampleCapacity, IList<IRangeDataMapper> rangeMappers)
        {
            this.sampleCapacity = sampleCapacity;
            this.rangeMappers = rangeMappers;
            ResetBuffer();
        }

        public void ResetBuffer()
        {
            Clear(blocks.Count);
            DecimatedData.Add(new List<IList<WaveformBufferInfo>>());
        }

        /// <summary>The plot-area sizes of the graphs fed, in the order of their range mappers.</summary>
        public void SetScreenSize(IList<Size> sizes) => screenSizes = sizes;

        /// <summary>For each graph, the most points of a channel one batch gives it: two per pixel of its width.</summary>
        public int[] GetDecimatedDataMaxSizes() =>
            rangeMappers.Select((_, graph) => 2 * (int)screenSizes[Math.Min(graph, screenSizes.Count - 1)].Width).ToArray();

        /// <summary>The samples held, block by block (the latest blocks all channels hold): each block one waveform per channel.</summary>
        public IList<AnalogWaveform<double>[]> GetCompleteBufferCopy()
        {
            var count = blocks.Count == 0 ? 0 : blocks.Min(channel => channel.Count);
            return Enumerable.Range(0, count).Select(block => blocks.Select(channel => channel[channel.Count - count + block]).ToArray()).ToList();
        }

        public void Dispose() => DecimatedData.Dispose();

        private void Clear(int channelCount)
        {
            blocks.Clear();
            channelSeconds.Clear();
            for (var channel = 0; channel < channelCount; channel++)
            {
                blocks.Add(new List<AnalogWaveform<double>>());
                channelSeconds.Add(0);
            }
            startTime = null;
        }
    }
}
