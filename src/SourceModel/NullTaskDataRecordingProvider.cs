/*
 * Null-object recording provider for tasks. It reports no data names, is never enabled or
 * recording, has no status and zero throughput, and refuses recording through CanRecord. Its
 * start, stop and finalize calls change nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using NationalInstruments.DataManagement.Design;
using NationalInstruments.DataTypes;
using NationalInstruments.PlatformFramework;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
	/// <summary>
	/// An <see cref="ITaskDataRecordingProvider"/> that does nothing.
	/// </summary>
	internal sealed class NullTaskDataRecordingProvider : ITaskDataRecordingProvider
	{
		/// <inheritdoc />
		public IEnumerable<Tuple<string, NIType>> DataNamesAndTypes => Enumerable.Empty<Tuple<string, NIType>>();

		/// <inheritdoc />
		public bool IsEnabled => false;

		/// <inheritdoc />
		public bool IsRecording => false;

		/// <inheritdoc />
		public IRecordingStatus RecordingStatus => null;

		/// <inheritdoc />
		public double Throughput => 0;

		/// <inheritdoc />
		public bool CanRecord()
		{
			// Always false, matching IsEnabled and IsRecording, which are also always false.
			return false;
		}

		/// <inheritdoc />
		public void FinalizeRecording()
		{
			// Expression.Empty only builds a void expression that is then discarded, so this
			// method and the other recording methods have no effect.
			Expression.Empty();
		}

		/// <inheritdoc />
		public void StartRecording()
		{
			Expression.Empty();
		}

		/// <inheritdoc />
		public void StartRecording(string logFilePath, string groupName, PrecisionDateTime timestamp,
			RecordingCompleteCallback onComplete)
		{
			Expression.Empty();
		}

		/// <inheritdoc />
		public void StopRecording()
		{
			Expression.Empty();
		}
	}
}
