// Stands in for the host framework's contextual help (NationalInstruments.ContextualHelp, SystemDiagram.Design): the help
// identifier of an element, the specification and manual links known for an identifier (as the host is given them), the
// links opened, the mark of the services that give context help, and the pinout command of the configuration pane.
using System.Collections.Generic;
using System.Windows;
using NationalInstruments.Composition;
using NationalInstruments.Shell;

namespace NationalInstruments.ContextualHelp
{
    /// <summary>Marks the services the shell asks an editor for to show context help.</summary>
    [System.AttributeUsage(System.AttributeTargets.Interface | System.AttributeTargets.Class, Inherited = true)]
    public sealed class ContextHelpServiceAttribute : System.Attribute
    {
    }

    [ContextHelpService]
    public interface IContextHelpInfoService
    {
        string GetHelpId();

        string GetHelpId(Point position);
    }

    /// <summary>The help of an item that gives one identifier wherever it is pointed at.</summary>
    public sealed class DefaultContextHelpInfoService : IContextHelpInfoService
    {
        private readonly string helpId;

        public DefaultContextHelpInfoService(string helpId, string partNumber, bool isDefault)
        {
            this.helpId = helpId;
        }

        public string GetHelpId() => helpId;

        public string GetHelpId(Point position) => helpId;
    }

    public static class ContextHelpHelper
    {
        /// <summary>The help of the element, when it gives its own.</summary>
        public static IContextHelpInfoService GetContextHelpIdInfo(string helpId, object view, object element) => element as IContextHelpInfoService;
    }

    public static class HelpCommonHelpers
    {
        /// <summary>The specification links by help identifier.</summary>
        public static IDictionary<string, string> SpecificationsLinks { get; } = new Dictionary<string, string>();

        /// <summary>The manual links by help identifier.</summary>
        public static IDictionary<string, string> MoreHelpLinks { get; } = new Dictionary<string, string>();

        /// <summary>The links opened, in order.</summary>
        public static IList<string> InvokedLinks { get; } = new List<string>();

        public static string CreateFullHelpId(string domain, string identifier, string topic) =>
            string.IsNullOrEmpty(topic) ? $"{domain}:{identifier}" : $"{domain}:{identifier}/{topic}";

        public static string GetSpecificationsLink(string helpId, ICompositionHost host) => Find(SpecificationsLinks, helpId);

        public static string GetMoreHelpLink(string helpId, ICompositionHost host) => Find(MoreHelpLinks, helpId);

        public static void InvokeNIHelpLink(ICompositionHost host, string link) => InvokedLinks.Add(link);

        private static string Find(IDictionary<string, string> links, string helpId) =>
            helpId != null && links.TryGetValue(helpId, out var link) ? link : null;
    }
}

namespace NationalInstruments.SystemDiagram.Design
{
    using NationalInstruments.ContextualHelp;

    public static class ContextHelpPinoutWindow
    {
        /// <summary>Adds the command that shows the pinout of the help's item.</summary>
        public static void AddCommandContentToCurrentContext(ICommandPresentationContext context, IContextHelpInfoService helpService, bool forConfigurationPane)
        {
            var parameter = new BaseCommandParameter();
            parameter.AttachService(helpService);
            context.Add(new ShellCommandInstance(new ShellRelayCommand { UniqueId = "NI.ShellCommands:Pinout", LabelTitle = "Pinout" }, parameter));
        }
    }
}
