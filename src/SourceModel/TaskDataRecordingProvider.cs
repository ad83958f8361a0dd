using NationalInstruments.DataManagement.Design;
using NationalInstruments.DataTypes;
using NationalInstruments.Composition;
using System;
using System.Collections.Generic;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
	/// <summary>
	/// A data recording provider for a Task.
	/// </summary>
	public sealed class TaskDataRecordingProvider : ITaskDataRecordingProvider
	{
		private readonly TaskRecorder taskRecorder;
		private readonly IInstrument instrument;
		private readonly ITaskRecorderObserver observer;
		private readonly Action startRecordingAction;
		private RecordingInformation recordingInformation;
		private bool delayedStartRecording;

		/// <summary>
		/// Instantiates a new instance of <see cref="TaskDataRecordingProvider"/>.
		/// </summary>
		/// <param name="instrument">The instrument providing the data.</param>
		/// <param name="host">The composition host to use for creating Utility Sessions.</param>
		/// <param name="observer">The observer to use for interacting with recordings.</param>
		/// <param name="startRecordingAction">The action to perform in order to start the instrument.</param>
		public TaskDataRecordingProvider(IInstrument instrument, ICompositionHost host, ITaskRecorderObserver observer, Action startRecordingAction)
		{
			this.instrument = instrument;
			this.observer = observer;
			this.startRecordingAction = startRecordingAction;
			taskRecorder = new TaskRecorder(this.instrument, host);
			// The observer is attached for the provider's lifetime and removed only in
			// FinalizeRecording.
			taskRecorder.AddRecorderObserver(this.observer);
		}

		/// <inheritdoc/>
		public bool IsRecording => taskRecorder.IsRecording;

		private struct RecordingInformation
		{
			public RecordingInformation(string logFilePath, string groupName, PrecisionDateTime timestamp, RecordingCompleteCallback onComplete)
			{
				LogFilePath = logFilePath;
				GroupName = groupName;
				Timestamp = timestamp;
				OnComplete = onComplete;
			}

			public string LogFilePath { get; }

			public string GroupName { get; }

			public PrecisionDateTime Timestamp { get; }

			public RecordingCompleteCallback OnComplete { get; }
		}

		/// <inheritdoc/>
		public IEnumerable<Tuple<string, NIType>> DataNamesAndTypes => taskRecorder.DataNamesAndTypes;

		/// <inheritdoc/>
		public bool IsEnabled => taskRecorder.IsEnabled;

		/// <inheritdoc/>
		public IRecordingStatus RecordingStatus => taskRecorder.RecordingStatus;

		/// <inheritdoc/>
		public double Throughput => taskRecorder.Throughput;

		/// <inheritdoc/>
		public void StartRecording()
		{
			// Does nothing unless a start was deferred while the instrument was stopped; the flag
			// is cleared first so the saved request runs only once.
			if (delayedStartRecording)
			{
				delayedStartRecording = false;

				var info = recordingInformation;
				taskRecorder.StartRecording(info.LogFilePath, info.GroupName, info.Timestamp, info.OnComplete);
			}
		}

		/// <inheritdoc/>
		public void FinalizeRecording()
		{
			// The observer is removed before finalizing.
			taskRecorder.RemoveRecorderObserver(observer);
			taskRecorder.FinalizeRecording();
		}

		/// <inheritdoc/>
		public bool CanRecord()
		{
			return taskRecorder.CanRecord();
		}

		/// <inheritdoc/>
		public void StartRecording(string logFilePath, string groupName, PrecisionDateTime timestamp,
			RecordingCompleteCallback onComplete)
		{
			// A running instrument records at once; a stopped one keeps the request and starts the
			// instrument, expecting the parameterless StartRecording to follow.
			if (!instrument.IsStopped)
			{
				taskRecorder.StartRecording(logFilePath, groupName, timestamp, onComplete);
			}
			else
			{
				delayedStartRecording = true;
				// A second deferred request before the start overwrites the first.
				recordingInformation = new RecordingInformation(logFilePath, groupName, timestamp, onComplete);
				startRecordingAction.Invoke();
			}
		}

		/// <inheritdoc/>
		public void StopRecording()
		{
			taskRecorder.StopRecording();
		}
	}
}
