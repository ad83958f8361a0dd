// Stands in for the host framework's compiler messages and their reflection: a message set on a DFIR root (its
// severity, category and descriptor: a resource dictionary and a key), the transform that gathers the messages to
// reflect and the one that reflects them through the root's reflector, which turns each descriptor into text (its own
// text, else the plug-in's additional texts, else the dictionary and key) and keeps it for the model it reflects onto;
// and the source model ids of a root.
using System.Collections.Generic;
using NationalInstruments.CommonModel;
using NationalInstruments.Compiler.SemanticAnalysis;
using NationalInstruments.Core;
using NationalInstruments.Dfir;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.Compiler
{
    public enum MessageSeverity
    {
        Error
    }

    public enum CompilePhase
    {
        Runtime
    }

    /// <summary>A message by its resource dictionary and its key in it.</summary>
    public sealed class MessageDescriptor
    {
        public MessageDescriptor(string resourceDictionaryName, string messageKey)
        {
            ResourceDictionaryName = resourceDictionaryName;
            MessageKey = messageKey;
        }

        public string ResourceDictionaryName { get; }

        public string MessageKey { get; }
    }

    /// <summary>A message set on a DFIR root.</summary>
    public sealed class DfirMessage
    {
        public DfirMessage(MessageSeverity severity, BuiltInMessageCategory category, MessageDescriptor descriptor, string[] arguments)
        {
            Severity = severity;
            Category = category;
            Descriptor = descriptor;
            Arguments = arguments;
        }

        public MessageSeverity Severity { get; }

        public BuiltInMessageCategory Category { get; }

        public MessageDescriptor Descriptor { get; }

        public string[] Arguments { get; }
    }

    /// <summary>A message reflected onto the model, with its text.</summary>
    public sealed class ReflectedMessage
    {
        public ReflectedMessage(MessageSeverity severity, MessageDescriptor descriptor, string text)
        {
            Severity = severity;
            Descriptor = descriptor;
            Text = text;
        }

        public MessageSeverity Severity { get; }

        public MessageDescriptor Descriptor { get; }

        public string Text { get; }
    }

    public abstract class MocReflector
    {
        private readonly IMessageDescriptorTranslator additionalErrorTexts;
        private readonly List<ReflectedMessage> messages = new List<ReflectedMessage>();

        protected MocReflector(IReflectableModel source, ReflectionCancellationToken reflectionCancellationToken, IScheduledActivityManager scheduledActivityManager,
            IMessageDescriptorTranslator additionalErrorTexts, Envoy buildSpecSource, CompileSpecification compileSpecification)
        {
            Source = source;
            this.additionalErrorTexts = additionalErrorTexts;
            BuildSpecSource = buildSpecSource;
            CompileSpecification = compileSpecification;
        }

        /// <summary>A reflector onto the same model for the same compile, with no message reflected yet.</summary>
        protected MocReflector(MocReflector reflector)
        {
            Source = reflector.Source;
            additionalErrorTexts = reflector.additionalErrorTexts;
            BuildSpecSource = reflector.BuildSpecSource;
            CompileSpecification = reflector.CompileSpecification;
        }

        public IReflectableModel Source { get; }

        public Envoy BuildSpecSource { get; }

        public CompileSpecification CompileSpecification { get; }

        /// <summary>The messages reflected onto the model, in the order they were reflected.</summary>
        public IReadOnlyList<ReflectedMessage> Messages => messages;

        internal void Reflect(DfirMessage message)
        {
            messages.Add(new ReflectedMessage(message.Severity, message.Descriptor, ErrorToDescription(message.Descriptor)));
        }

        protected virtual string ErrorToDescription(MessageDescriptor descriptor) =>
            additionalErrorTexts?.Translate(descriptor) ?? descriptor.ResourceDictionaryName + ": " + descriptor.MessageKey;

        protected virtual string ErrorAttributeTitleToString(string shippingCategory, string title) => title;

        protected abstract MocReflector CopyMocReflector();
    }

    /// <summary>Gathers the messages set on the DFIR root as the errors to reflect.</summary>
    public sealed class ComputeErrorsToReflectTransform : IDfirTransform
    {
        public void Execute(DfirRoot dfirRoot, CompileCancellationToken cancellation)
        {
            dfirRoot.ErrorsToReflect.AddRange(dfirRoot.Messages);
        }
    }

    /// <summary>Reflects the errors gathered on the DFIR root through its reflector.</summary>
    public sealed class ReflectErrorsTransform : IDfirTransform
    {
        public ReflectErrorsTransform(CompilePhase phase)
        {
            Phase = phase;
        }

        public CompilePhase Phase { get; }

        public void Execute(DfirRoot dfirRoot, CompileCancellationToken cancellation)
        {
            dfirRoot.ErrorsToReflect.ForEach(dfirRoot.Reflector.Reflect);
        }
    }
}

namespace NationalInstruments.Compiler.SemanticAnalysis
{
    public enum BuiltInMessageCategory
    {
        DfirBuild
    }
}

namespace NationalInstruments.MocCommon.Validation
{
    using NationalInstruments.Compiler;

    public static class DfirMessageHelper
    {
        public static void SetDfirMessage(DfirRoot dfirRoot, MessageSeverity severity, BuiltInMessageCategory category, MessageDescriptor message, string[] arguments)
        {
            dfirRoot.Messages.Add(new DfirMessage(severity, category, message, arguments));
        }
    }
}

namespace NationalInstruments.MocCommon.SourceModel
{
    public static class DfirSourceModelUtilities
    {
        /// <summary>Records the element the DFIR root is built from.</summary>
        public static void SetSourceModelId(DfirRoot dfirRoot, Element element)
        {
            dfirRoot.SourceModelIds.Add(element);
        }
    }
}

namespace NationalInstruments.SourceModel
{
    using NationalInstruments.Compiler;

    /// <summary>Gives the text of messages.</summary>
    public interface IMessageDescriptorTranslator
    {
        /// <summary>The message's text; null when the translator has none for it.</summary>
        string Translate(MessageDescriptor descriptor);
    }
}

namespace NationalInstruments.CommonModel
{
    /// <summary>A model that compile messages are reflected onto: a definition.</summary>
    public interface IReflectableModel
    {
    }
}
