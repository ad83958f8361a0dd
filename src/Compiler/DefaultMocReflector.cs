using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.CommonModel;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.InstrumentFramework.Document.Compiler
{
    /// <summary>
    /// Custom Moc reflector for Task definitions.
    /// </summary>
    /// <seealso cref="NationalInstruments.Compiler.MocReflector" />
    public sealed class DefaultMocReflector : MocReflector
    {
        internal DefaultMocReflector(IReflectableModel source, ReflectionCancellationToken reflectionCancellationToken, IScheduledActivityManager scheduledActivityManager, IMessageDescriptorTranslator additionalErrorTexts, Envoy buildSpecSource, CompileSpecification compileSpecification) : base(source, reflectionCancellationToken, scheduledActivityManager, additionalErrorTexts, buildSpecSource, compileSpecification)
        {
    }

        /// <summary>
        /// Used only by CopyMocReflector to clone this reflector through the base copy constructor.
        /// </summary>
        DefaultMocReflector(DefaultMocReflector reflector)
            : base(reflector)
        {
        }

        protected override string ErrorToDescription(MessageDescriptor descriptor)
        {
            int taskMocErrorCode;

            // Only messages from the task moc resource dictionary with a numeric key are mapped to
            // the local error enum.
            if (descriptor.ResourceDictionaryName == "InstrumentFrameworkTaskMoc" &&
                int.TryParse(descriptor.MessageKey, out taskMocErrorCode))
            {
                var taskMocError = (TaskMocErrorCodes)taskMocErrorCode;

                // Only the invalid driver configuration code gets a local string; other codes fall
                // through to the base description.
                if (taskMocError == TaskMocErrorCodes.InvalidDriverConfiguration)
                {

                    return Resources.Strings.InvalidDriverConfigurationError;
                }
            }
            // Reflect basic descriptions on the members
            return base.ErrorToDescription(descriptor);
        }

        /// <summary>
        /// Converts the <see cref="T:NationalInstruments.CommonModel.MessageDescriptor.AttributeTitle" /> property
        /// of a <see cref="T:NationalInstruments.CommonModel.MessageDescriptor" /> to a string leveraging <see cref="T:NationalInstruments.SourceModel.IMessageDescriptorTranslator" />
        /// if needed.
        /// </summary>
        /// <param name="shippingCategory">Name of the resource file used for <paramref name="title" /> localized translation.</param>
        /// <param name="title">Title that corresponds the the <see cref="T:NationalInstruments.CommonModel.MessageDescriptor.AttributeTitle" /> property.</param>
        /// <returns>
        /// String equivalent of the <see cref="T:NationalInstruments.CommonModel.MessageDescriptor.AttributeTitle" />, possibly
        /// localized.
        /// </returns>
        protected override string ErrorAttributeTitleToString(string shippingCategory, string title)
        {
            // Always null, so no attribute title text is produced for errors from this reflector.
            return null;
        }

        protected override MocReflector CopyMocReflector()
        {
            // Returns the derived type so copies keep the overridden error text handling.
            return new DefaultMocReflector(this);
        }
    }
}
