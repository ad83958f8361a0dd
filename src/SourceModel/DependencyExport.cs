using System.ComponentModel.Composition;
using System.Threading.Tasks;
using NationalInstruments.DataTypes;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.Transactions;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
	/// <summary>
	/// The dependency export service for Tasks.
	/// </summary>
	public sealed class TaskDependencyExportService : SimpleDependencyExportService
	{
		/// <inheritdoc/>
		public override bool Initialized => true;

		/// <inheritdoc/>
		protected override void InitializeExports()
		{
		}
	}

	/// <summary>
	/// Factory for deploy reporting.
	/// </summary>
	[ExportEnvoyServiceFactory(typeof(IDependencyTargetExport))]
	[BindsToModelDefinitionType("NationalInstruments.InstrumentFramework.Document.SourceModel.Task")]
	public sealed class TaskDependencyExportServiceFactory : EnvoyServiceFactory
	{
		/// <inheritdoc/>
		protected override EnvoyService CreateService() => new TaskDependencyExportService();
	}
}
