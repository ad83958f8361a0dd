/*
 * Envoy service that holds a TaskCache for a task and exposes its cached signature. Its overrides
 * create a new TaskCache, look up an existing one among the envoy's definition caches, and pass
 * transaction events on to the cache's OnModelEdits.
 */
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.DataTypes;
using System.Linq;
using System.Collections.Generic;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
	/// <summary>
	/// An export service for caching Task information.
	/// </summary>
	public class TaskCacheService : MethodCallTargetService
	{
		/// <summary>
		/// The signature that was last cached.
		/// </summary>
		public virtual NIType Signature => TaskCache?.Signature ?? NIType.Unset;

		/// <inheritdoc />
		protected override BasicModelCache CreateBasicModelCache()
		{
			return TaskCache.Create(ElementCreateInfo.ForNew);
		}

		/// <inheritdoc />
		protected override BasicModelCache GetCacheFromUserSettings()
		{
			// FirstOrDefault gives null when no TaskCache is stored for the definition.
			return AssociatedEnvoy.GetDefinitionCaches<TaskCache>().FirstOrDefault();
		}

		/// <inheritdoc />
		protected override IEnumerable<string> GetExportChangesFromTransaction(TransactionEventArgs e)
		{
			return TaskCache?.OnModelEdits(e) ?? Enumerable.Empty<string>();
		}

		/// <summary>
		/// When no cache is present this is null, and then Signature falls back to NIType.Unset and
		/// no export changes are reported.
		/// </summary>
		private TaskCache TaskCache => (TaskCache)BasicModelCache;
	}
}
