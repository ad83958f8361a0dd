/*
 * Builds configuration pane content from trees of view model attributes.
 * CreateConfigurationPaneContent opens a Task or Channel section and hands the list to
 * AddCommandsToGroup, which recurses through group attributes to make documentation, default or
 * named groups, and turns each leaf into a command and layout factory through the shared
 * type-keyed factory dictionary. Documentation groups get the static manual and specifications
 * buttons. Their parameter carries a context help service, which the can-execute and execute
 * handlers later query to resolve help links for the current selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using NationalInstruments.Composition;
using NationalInstruments.ContextualHelp;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.PropertyBinding.Design;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.InstrumentFramework.Document.Resources;
using NationalInstruments.SystemDiagram.Design;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>Factory class for building configuration pane content.</summary>
    public static class AttributeViewModelToViewContentConverter
    {
        /// <summary>Command that opens the specifications of the selection.</summary>
        public static readonly ICommandEx SpecificationCommand = new ShellSelectionRelayCommand(
            OnExecuteSpecificationCommand,
            CanExecuteSpecificationCommand)
        {
            UniqueId = "NI.ShellCommands:Specs",
            LabelTitle = Strings.Specs,
            LargeImageSource =
                ResourceHelpers.LoadImage(typeof(ShellCommands), "ContextHelp/Images/Specifications_32x32.png"),
            UIType = "button",
            SupportsMultipleSelection = true
        };

        /// <summary>Command that opens the user manual of the selection.</summary>
        public static readonly ICommandEx UserManualCommand = new ShellSelectionRelayCommand(
            OnExecuteUserManualCommand,
            CanExecuteUserManualCommand)
        {
            UniqueId = "NI.ShellCommands:UserManual",
            LabelTitle = Strings.Manual,
            LargeImageSource =
                ResourceHelpers.LoadImage(typeof(ShellCommands), "ContextHelp/Images/Manual_32x32.png"),
            UIType = "button",
            SupportsMultipleSelection = true
        };
        
        /// <summary>Converts an attribute view model to a view content</summary>
        public static readonly Dictionary<Type, IViewModelAttributeContentFactory>
            ViewModelAttributeContentFactoryForViewModelAttributeType =
                new Dictionary<Type, IViewModelAttributeContentFactory>
                {
                    {typeof(IEnumViewModelAttribute), new EnumViewModelAttributeContentFactory()},
                    {typeof(IStringViewModelAttribute), new StringViewModelAttributeContentFactory()},
                    {typeof(IColorViewModelAttribute), new ColorViewModelAttributeContentFactory()},
                    {typeof(IDoubleViewModelAttribute), new DoubleViewModelAttributeContentFactory()},
                    {typeof(IBooleanViewModelAttribute), new BooleanViewModelAttributeContentFactory()},
                    {typeof(IIntegerViewModelAttribute), new IntegerViewModelAttributeContentFactory()},
                    {typeof(ITimestampViewModelAttribute), new TimestampViewModelAttributeContentFactory()},
                    {typeof(IKeyedEnumViewModelAttribute), new KeyedEnumViewModelAttributeContentFactory()}
                };

        /// <summary>Adds the commands to a group description.</summary>
        /// <param name="attributeList">The attributes that should be created into commands to the group description.</param>
        /// <param name="context">The context in which the command should be shown.</param>        
        /// <param name="canConfigureChannel">Whether the channel parameters are shown.</param>
        public static void AddCommandsToGroup(
            IEnumerable<IViewModelAttribute> attributeList,
            ICommandPresentationContext context,
            bool canConfigureChannel)
        {
            // Attributes with ShowInConfigurationPane false are skipped, along with all of their
            // children.
            foreach (var viewModelAttribute in attributeList.Where(a => a.ShowInConfigurationPane))
            {
                // Groups never reach the factory dictionary; only non-group attributes are turned
                // into commands.
                if (viewModelAttribute is IGroupViewModelAttribute groupViewModelAttribute)
                {
                    // The documentation check comes before IsDefault, so a group that is both is
                    // rendered only as the documentation group.
                    if (groupViewModelAttribute.IsDocumentation)
                    {
                        AddDocumentationGroup(context, groupViewModelAttribute);
                    }
                    else if (!groupViewModelAttribute.IsDefault)
                    {
                        // A named group gets its own header command, whose label and help id come
                        // from the group attribute.
                        ICommandEx groupCommand = CreateCommandForGroupViewModelAttribute(groupViewModelAttribute);

                        // Disposing the value returned by AddGroup closes the group, so children
                        // added inside this using block become nested under the header.
                        using (
                            context.AddGroup(
                                groupCommand,
                                new CategoryLayoutFactory(context)
                                {
                                    Margin = ConfigurationPaneExtensions.HeaderChildrenMargin,
                                    MarginForChildren = ConfigurationPaneExtensions.StandardMargin
                                }))
                        {
                            // The recursion passes canConfigureChannel unchanged, so nested groups
                            // follow the same channel-visibility rule as the top level.
                            AddCommandsToGroup(groupViewModelAttribute.Children, context, canConfigureChannel);
                        }
                    }
                    else
                    {
                        // Default groups have no header of their own; their children are placed
                        // under the shared default group command.
                        using (context.AddGroup(ConfigurationPaneCommands.DefaultGroupCommand))
                        {
                            AddCommandsToGroup(groupViewModelAttribute.Children, context, canConfigureChannel);
                        }
                    }
                }
                else
                {
                    // The attribute is matched against the dictionary keys. When no registered
                    // interface matches, nothing is added, so unsupported attribute kinds are
                    // silently left out of the pane.
                    Type viewModelInterface = ViewModelAttributeUtility.GetImplementedInterface(viewModelAttribute, ViewModelAttributeContentFactoryForViewModelAttributeType.Keys);
                    if (viewModelInterface != null)
                    {
                        // The factory returns both the command and the layout factory through out
                        // parameters, and the two are added as a pair.
                        ViewModelAttributeContentFactoryForViewModelAttributeType[viewModelInterface]
                            .CreateContentForConfigurationPane(viewModelAttribute, canConfigureChannel, out var command, out var factory);
                        context.Add(command, factory);
                    }
                }
            }
        }

        /// <summary>
        /// Adds commands for linking to documentation to the config pane.
        /// </summary>
        /// <param name="context">The presentation context receiving commands.</param>
        /// <param name="groupViewModelAttribute">Group attribute containing the NISpecification and NIUserManual content.</param>
        public static void AddDocumentationGroup(ICommandPresentationContext context, IGroupViewModelAttribute groupViewModelAttribute)
        {
            // This requires the documentation group to have at least one child that is a pinout
            // attribute. First throws on an empty Children list, and the cast throws on any other
            // type.
            var firstAttribute = (IPinoutViewModelAttribute)groupViewModelAttribute.Children.First();
            var systemModelContent = firstAttribute.CurrentValue.SystemModelContent;
            // Whichever branch runs, the service ends up non-null before it is attached to the
            // command parameter below.
            IContextHelpInfoService contextHelpService;
            if (systemModelContent == null)
            {
                // If the current element is null (for example, a task without channels)
                // then we fall back to a default help service
                contextHelpService = new DefaultContextHelpInfoService(string.Empty, string.Empty, true);
            }
            else
            {
                // The help lookup is driven only by the system model content; the string and
                // second arguments are passed as null.
                contextHelpService = ContextHelpHelper.GetContextHelpIdInfo((string)null, null, systemModelContent);
            }

            // The helper may still return null for content it has no help for, so the same default
            // service is used in that case too.
            if (contextHelpService == null)
            {
                contextHelpService = new DefaultContextHelpInfoService(string.Empty, string.Empty, true);
            }

            // Documentation buttons are laid out in a wrap panel rather than the category layout
            // used for named groups.
            using (context.AddGroup(ConfigurationPaneCommands.DocumentationGroupCommand, WrapPanelLayoutFactory.ForConfigurationPane))
            {
                // A single parameter instance is shared by both buttons. The can-execute and
                // execute handlers read the help service back from it with QueryService.
                var parameter = new BaseCommandParameter();
                parameter.AttachService(contextHelpService);

                context.Add(new ShellCommandInstance(UserManualCommand, parameter));
                context.Add(new ShellCommandInstance(SpecificationCommand, parameter));
                // The pinout window contributes its own commands into the same open group, using
                // the same help service.
                ContextHelpPinoutWindow.AddCommandContentToCurrentContext(context, contextHelpService, true);
            }
        }

        /// <summary>Gets a view from a view model.</summary>
        /// <param name="viewModelAttribute">The view model attribute from which the view will be created.</param>
        public static FrameworkElement GetViewModelControlForSelectableItem(IViewModelAttribute viewModelAttribute)
        {
            Type viewModelInterface = GetViewModelInterfaceTypeForContentCreator(viewModelAttribute);
            // A null attribute, or one implementing none of the registered interfaces, yields null
            // here instead of throwing.
            if (viewModelInterface == null) { return null; }

            return ViewModelAttributeContentFactoryForViewModelAttributeType[viewModelInterface]
                .GetControlForSelectableItem(viewModelAttribute);
        }

        /// <summary>Creates content for the configuration pane.</summary>
        public static void CreateConfigurationPaneContent(IEnumerable<IViewModelAttribute> attributeList, ICommandPresentationContext context, bool canConfigureChannel)
        {
            if (attributeList == null) { return; }

            // With no attributes and an empty selection, an empty Task section is added first. The
            // next using block then adds the section that receives the (empty) command list.
            if (attributeList.Any() == false && context.Selection.Any() == false)
            {
                // If we are configuring only the task, we still need the "Task" group.
                using (
                    context.AddConfigurationPaneContent(Strings.Task))
                {
                }
            }

            // The section title depends only on whether anything is selected, not on the
            // attributes. Any selection gives Channel, and none gives Task.
            using (context.AddConfigurationPaneContent(context.Selection.Any() ? Strings.Channel : Strings.Task))
            {
                AddCommandsToGroup(attributeList, context, canConfigureChannel);
            }
        }

        /// <summary>Gets the interface type that is a key in the <see cref="ViewModelAttributeContentFactoryForViewModelAttributeType"/> dictionary.</summary>
        /// <param name="viewModelAttribute">The view model attribute.</param>
        public static Type GetViewModelInterfaceTypeForContentCreator(IViewModelAttribute viewModelAttribute)
        {
            // Unlike the lookup in AddCommandsToGroup, this takes the first of the runtime type's
            // interfaces that is a key. Type.GetInterfaces returns them in no guaranteed order, so
            // an attribute implementing two registered interfaces may resolve to either one.
            return GetInterfacesForType(viewModelAttribute).FirstOrDefault(viewModelInterface =>
                     ViewModelAttributeContentFactoryForViewModelAttributeType.ContainsKey(viewModelInterface));
        }

        private static IEnumerable<Type> GetInterfacesForType(IViewModelAttribute viewModelAttribute)
        {
            // The null-conditional turns a null attribute into an empty sequence, so callers never
            // see a null collection.
            return viewModelAttribute?.GetType().GetInterfaces().ToList() ?? Enumerable.Empty<Type>();
        }

        /// <summary>
        /// Creates a ICommandEx for a given IGroupViewModelAttribute.
        /// </summary>
        /// <param name="viewModelAttribute">The group element to be added as command.</param>
        private static ICommandEx CreateCommandForGroupViewModelAttribute(IViewModelAttribute viewModelAttribute)
        {
            var groupCommand = new ShellRelayCommand();
            groupCommand.LabelTitle = viewModelAttribute.Name;
            // The help id is built from the attribute's help source domain and identifier with an
            // empty third part, so HelpSource must be non-null.
            groupCommand.UniqueId = HelpCommonHelpers.CreateFullHelpId(
                viewModelAttribute.HelpSource.Domain,
                viewModelAttribute.HelpSource.Identifier,
                string.Empty);
            return groupCommand;
        }

        #region Documentation Links

        private static bool CanExecuteSpecificationCommand(
            ICommandParameter parameter,
            IEnumerable<IViewModel> selection,
            ICompositionHost host,
            DocumentEditSite site)
        {
            // Visible is forced true on every query, so the button stays shown and is only enabled
            // or disabled.
            parameter.Visible = true; // If the selection supports NI Specifications, we should show the command
            var enabledService = parameter.QueryService<IContextHelpInfoService>().FirstOrDefault();
            // The command is enabled only when a help service is attached and a specifications
            // link can be resolved for the computed help id.
            return enabledService != null && HelpCommonHelpers.GetSpecificationsLink(GetHelpIdentifier(selection, enabledService), host) != null;
        }

        private static void OnExecuteSpecificationCommand(
            ICommandParameter parameter,
            IEnumerable<IViewModel> selection,
            ICompositionHost host,
            DocumentEditSite site)
        {
            // A missing service makes execution a no-op rather than an error.
            var enabledService = parameter.QueryService<IContextHelpInfoService>().FirstOrDefault();
            if (enabledService != null)
            {
                // The link is resolved again at execution time instead of being reused from the
                // can-execute check, so it reflects the selection and mouse position current at
                // the moment of the click.
                HelpCommonHelpers.InvokeNIHelpLink(host, HelpCommonHelpers.GetSpecificationsLink(GetHelpIdentifier(selection, enabledService), host));
            }
        }

        private static bool CanExecuteUserManualCommand(
            ICommandParameter parameter,
            IEnumerable<IViewModel> selection,
            ICompositionHost host,
            DocumentEditSite site)
        {
            // As with the specifications command, the button is always made visible and the link
            // lookup alone decides whether it is enabled.
            parameter.Visible = true; // If the selection supports a user manual, we should show the command
            var enabledService = parameter.QueryService<IContextHelpInfoService>().FirstOrDefault();
            // This uses the more-help link lookup where the specifications command uses
            // GetSpecificationsLink, but follows the same help id path.
            return enabledService != null && HelpCommonHelpers.GetMoreHelpLink(GetHelpIdentifier(selection, enabledService), host) != null;
        }

        private static void OnExecuteUserManualCommand(
            ICommandParameter parameter,
            IEnumerable<IViewModel> selection,
            ICompositionHost host,
            DocumentEditSite site)
        {
            // Execution is skipped when the parameter carries no help service.
            var enabledService = parameter.QueryService<IContextHelpInfoService>().FirstOrDefault();
            if (enabledService != null)
            {
                HelpCommonHelpers.InvokeNIHelpLink(host, HelpCommonHelpers.GetMoreHelpLink(GetHelpIdentifier(selection, enabledService), host));
            }
        }

        /// <summary>
        /// Returns null only when no service is given. Otherwise it returns either the service's
        /// general help id or a position-specific one.
        /// </summary>
        private static string GetHelpIdentifier(IEnumerable<IViewModel> selection, IContextHelpInfoService service)
        {
            if (service == null)
            {
                return null;
            }

            // Only the first selected view model is considered, even though these commands support
            // multiple selection.
            var viewModel = selection.FirstOrDefault();
            // An empty selection, a missing view or an empty view all fall back to the service's
            // general help id.
            if (viewModel == null || viewModel.View == null || viewModel.View.IsEmpty)
            {
                return service.GetHelpId();
            }

            // The current mouse position within the first selected view picks the help id, so the
            // link can depend on where the pointer is over the view.
            return service.GetHelpId(UIPosition.GetCurrentMousePosition(viewModel.View));
        }
        #endregion
    }
}
