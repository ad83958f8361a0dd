/*
 * Supplies project-item behaviour for task documents. The base factory returns a new
 * TaskProjectItemInfo on each CreateService call, and that service decides whether the item may be
 * renamed and whether a proposed name is acceptable. A rename is blocked when any linked envoy's
 * item info has CanConfigureTask cleared. Name checks go through the task document's own validator
 * after the last extension is stripped, and a failure shows a message box.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.PlatformFramework;
using System.ComponentModel.Composition;
using NationalInstruments.ProjectExplorer;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.Core.IO;
using System.Text.RegularExpressions;
using NationalInstruments.Core;
using NationalInstruments.PlatformFramework.Resources;
using System.Globalization;
using NationalInstruments.InstrumentFramework.Document.Resources;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
	/// <summary>
	/// Base factory that creates <see cref="TaskProjectItemInfo"/> services.
	/// </summary>
	public abstract class BaseTaskProjectItemInfoFactory : EnvoyServiceFactory
	{
		/// <inheritdoc />
		protected override EnvoyService CreateService()
		{
			return new TaskProjectItemInfo();
		}
	}

	/// <summary>
	/// Represents the task project item.
	/// </summary>
	public sealed class TaskProjectItemInfo : ProjectItemInfoSourceFileReferenceDefaultService
	{
		/// <summary>
		/// Initializes a new instance of <see cref="TaskProjectItemInfo"/> class.
		/// </summary>
		public TaskProjectItemInfo()
		{
			// A new item is configurable by default, so it does not block renames of the items it
			// is linked to.
			CanConfigureTask = true;
		}

		/// <inheritdoc />
		public override bool CanRename
		{
			get
			{
				// The first IProjectItemInfo service on each linked envoy is cast to
				// TaskProjectItemInfo. One linked item with CanConfigureTask false is enough to
				// forbid the rename.
				foreach (Envoy envoy in AssociatedEnvoy.LinkedEnvoys)
				{
					var info = (TaskProjectItemInfo)envoy.QueryService<IProjectItemInfo>().First();
					if (info != null && !info.CanConfigureTask)
					{
						return false;
					}
				}
				return true;
			}
		}

		/// <summary>
		/// Flag that specifies if the Task document can be exposed for edit.
		/// </summary>
		public bool CanConfigureTask { get; set; }

		/// <summary>
		/// Matches a final extension, which is a dot followed by one or more non-dot characters at
		/// the end. For example, "Run1.txt" becomes "Run1" and "a.b.c" becomes "a.b", while "abc."
		/// has no match and stays unchanged.
		/// </summary>
		private static readonly Regex FileExtensionPattern = new Regex(@"\.[^\.]+$");

		/// <inheritdoc />
		public override bool ValidateName(string name)
		{
			TaskDocument taskDocument = TaskDocument;
			// No check is needed when no task document is open for edit, or when the name equals
			// the envoy's current file name.
			if (taskDocument == null || name == AssociatedEnvoy.FileName())
			{
				return true;
			}

			INameValidator nameValidator = taskDocument.CreateNameValidator();
			if (nameValidator == null)
			{
				// no name validator === anything is fair game
				return true;
			}
			
			string nameWithoutExtension = FileExtensionPattern.Replace(name, string.Empty);
			// Rejects the name if the full name has characters that are invalid in file names, or
			// if the validator does not find the extension-less name valid as a component name.
			if (name.IndexOfAny(LongPath.GetInvalidFileNameChars()) != -1 || nameValidator.ValidateName(nameWithoutExtension, NameValidationType.Component) != NameValidationResult.Valid)
			{
				// Characters below U+0020 are left out of the listed invalid characters shown in
				// the message.
				var invalidChars = new string(nameValidator.GetInvalidNameCharacters(NameValidationType.Component).Where(c=> c >= ' ').ToArray());
				NIMessageBox.Show(string.Format(CultureInfo.InvariantCulture, Strings.TaskNameIllegalCharactersDescription,
						nameWithoutExtension, invalidChars), Strings.TaskNameIllegalCharactersTitle);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Null when the envoy has no edit document, or when its edit document is not a
		/// TaskDocument.
		/// </summary>
		private TaskDocument TaskDocument
		{
			get { return AssociatedEnvoy.EditDocument() as TaskDocument; }
		}
	}
}
