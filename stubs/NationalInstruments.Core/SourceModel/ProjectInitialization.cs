// Stands in for the host framework's project initializations (NationalInstruments.SourceModel.Envoys): the parts
// exported with [ExportProjectInitialization(priority)] that the host calls, in priority order, when it creates a
// project (and, when started with a command line, with its arguments), parses one or finishes loading its files.
using System;
using System.ComponentModel.Composition;
using NationalInstruments.Core;
using NationalInstruments.DynamicProperties;

namespace NationalInstruments.SourceModel.Envoys
{
    public interface IProjectInitialization
    {
        ITargetScopeService CreateDefaultTarget(Project project);

        void InitializeFromCommandLine(Project project, CommandLineArguments arguments);

        void InitializeNewProject(Project project, ProjectCreateInfo projectCreateInfo);

        void OnProjectParsed(Project project, IParsableVersionInformation parsedVersionInfo);

        System.Threading.Tasks.Task OnSourceFileBackgroundLoadCompleteAsync(Project project);
    }

    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ExportProjectInitializationAttribute : ExportAttribute
    {
        public ExportProjectInitializationAttribute(float priority)
            : base(typeof(IProjectInitialization))
        {
            Priority = priority;
        }

        /// <summary>The lower runs first.</summary>
        public float Priority { get; }
    }

    /// <summary>What a new project is created with.</summary>
    public sealed class ProjectCreateInfo
    {
    }
}

namespace NationalInstruments.DynamicProperties
{
    /// <summary>The versions a parsed file was saved with.</summary>
    public interface IParsableVersionInformation
    {
    }
}
