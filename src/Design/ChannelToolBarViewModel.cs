/*
 * Builds a channel-specific I/O toolbar. Both AddIOToolbarCommands overloads push a
 * ChannelToolBarContentBuilder as the root builder on the presentation context and open a group
 * for the side command. They then add either one command or a nested group of commands inside it.
 */
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.Shell;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    public sealed class ChannelToolBarViewModel : ShellToolBarViewModel<ChannelToolBarContent>
    {
        public static void AddIOToolbarCommands(ICommandEx command, ICommandVisualFactory? visualFactory, ICommandPresentationContext context, ICommandEx sideCommand)
        {
            // The context must really be a CommandContentBuilder, or the cast throws. The nested
            // using scopes end in reverse order, so added commands land in the side-command group
            // under the channel builder.
            using (((CommandContentBuilder)context).AddRootContentBuilder(new ChannelToolBarContentBuilder()))
            using (context.AddGroup(sideCommand))
            {
                if (visualFactory != null)
                    context.Add(command, visualFactory);
                else
                    context.Add(command);
            }
        }

        /// <summary>
        /// Adds a second, inner group built by groupFactory, so every command in the list sits two
        /// levels deep under the side command.
        /// </summary>
        public static void AddIOToolbarCommands(ICommandEx groupCommand, IEnumerable<ICommandEx> commands, ICommandVisualLayoutFactory groupFactory, ICommandPresentationContext context, ICommandEx sideCommand)
        {
            using (((CommandContentBuilder)context).AddRootContentBuilder(new ChannelToolBarContentBuilder()))
            using (context.AddGroup(sideCommand))
            using (context.AddGroup(groupCommand, groupFactory))
                foreach (var command in commands)
                    context.Add(command);
        }

        protected override void OnEditControlContentChanged(ICommandContentManager commandContentManager, bool forceRefreshCommands)
        {
            // The base refresh runs only while the toolbar has no items; once it is populated,
            // later content changes leave the existing items as they are.
            if (!Items.Any())
                base.OnEditControlContentChanged(commandContentManager, forceRefreshCommands);
        }
    }
}
