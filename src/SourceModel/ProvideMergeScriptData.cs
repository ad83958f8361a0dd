using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.Shell;
using NationalInstruments.VI.Design;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.PlatformFramework;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
	/// <summary>
	/// An adapter class that provides the merge script data for the clipboard.
	/// </summary>
	public sealed class TaskProvideMergeScriptData : EnvoyService, IProvideMergeScriptData
	{
		/// <inheritdoc />
		public IEnumerable<MergeScriptData> MergeScriptData
		{
			get
			{
				Envoy loadedEnvoy = AssociatedEnvoy;
				// An envoy under the null target has no loadable document, so the first linked
				// envoy that is not under the null target stands in for it.
				if (loadedEnvoy.IsUnderNullTarget())
				{
					loadedEnvoy = AssociatedEnvoy.LinkedEnvoys.FirstOrDefault(linkedEnvoy => !linkedEnvoy.IsUnderNullTarget());
				}

				if (loadedEnvoy == null)
				{
					// This means there aren't any non-"Null Target" linked Envoys, and IsUnderNullTarget is true.
					// That shouldn't happen but anyway.
					yield break;
				}
				
				if (!(loadedEnvoy.ReferenceDefinition is TaskDefinition))
				{
					// Loading is started only to make the document available later; the loaded
					// result is disposed once it arrives so the reference is not kept.
					loadedEnvoy.LoadAsync().ContinueWith(loadTask => loadTask.Result?.Dispose());

					// While the document loads, placeholders go on the clipboard; each builds its
					// real merge script once the document is bound.
					yield return DragDropPlacementHelpers.CreatePlaceholderForUnloadedDocument(
						AssociatedEnvoy.Host, VIDiagramControl.ClipboardDataFormat, "Diagram", loadedEnvoy,
						() => TaskPlaceholderNode.Create(ElementCreateInfo.ForNew));

					// Like the diagram one, this placeholder binds the loadable envoy.
					yield return DragDropPlacementHelpers.CreatePlaceholderForUnloadedDocument(
						AssociatedEnvoy.Host, VIPanelControl.ClipboardDataFormat, "Panel", loadedEnvoy,
						() => TaskPlaceholderControl.Create(ElementCreateInfo.ForNew));
				}
				else
				{
					// Relies on the document manager set in OnAttached, so the property is only
					// usable while attached.
					var taskDocument = documentManager.BindDocument(loadedEnvoy) as TaskDocument;
					string mergeScript = taskDocument.CreateDiagramMergeScript();

					// Formats with an empty script are skipped, so zero, one or two entries may be
					// yielded.
					if (!string.IsNullOrEmpty(mergeScript))
					{
						yield return new MergeScriptData(mergeScript, VIDiagramControl.ClipboardDataFormat);
					}

					mergeScript = taskDocument.CreatePanelMergeScript();
					if (!string.IsNullOrEmpty(mergeScript))
					{
						yield return new MergeScriptData(mergeScript, VIPanelControl.ClipboardDataFormat);
					}
				}
			}
		}

		private IDocumentManager documentManager;

		/// <inheritdoc />
		public Task<IEnumerable<MergeScriptData>> GetFilteredMergeScriptsAsync(IMergeScriptFilter filter)
		{
			// Enumerating the property here runs the load check and may start a load.
			return MergeScriptData.GetFilteredMergeScriptsAsync(filter);
		}

		protected override void OnAttached(Envoy associatedEnvoy)
		{
			base.OnAttached(associatedEnvoy);
			// Resolved once on attach and cleared on detach, so the document manager is not held
			// past the envoy's lifetime.
			documentManager = AssociatedEnvoy.Host.GetSharedExportedValue<IDocumentManager>();
		}

		protected override void OnDetach(Envoy associatedEnvoy)
		{
			base.OnDetach(associatedEnvoy);
			documentManager = null;
		}
	}

	/// <summary>
	/// Export factory for TaskProvideMergeScriptData.
	/// </summary>
	[ExportEnvoyServiceFactory(typeof(IProvideMergeScriptData))]
	[PartMetadata("ExportIdentifier", "{E0F1A31A-B077-4841-AD19-8F37F0AFA53E}")]
	[BindsToModelDefinitionType("NationalInstruments.InstrumentFramework.Document.SourceModel.Task")]
	public sealed class TaskProvideMergeScriptDataFactory : EnvoyServiceFactory
	{
		/// <inheritdoc />
		protected override EnvoyService CreateService()
		{
			return new TaskProvideMergeScriptData();
		}
	}
}
