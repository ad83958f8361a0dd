// Stands in for the host framework's native method calls: the builder of the type of a call into a native library (its
// entry point, library, calling convention, settings, return type and parameters, each with its type and how it is
// passed in and handed back), the type it builds, and the node that gets a reference to the running application.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;

namespace NationalInstruments.DataTypes
{
    /// <summary>How a parameter's value is passed: read by the method, or not passed that way.</summary>
    public enum NIParameterPassingRule
    {
        Unused,
        Read
    }
}

namespace NationalInstruments.Dfir
{
    public enum NativeMethodThreadingRestriction
    {
        Unispecified
    }

    public enum NativeMethodErrorCheckingLevel
    {
        NoErrorChecking
    }

    public enum NativeMethodStringEncoding
    {
        CString
    }

    /// <summary>How a native method takes a parameter.</summary>
    public sealed class NativeMethodParameterType
    {
        private readonly string description;

        private NativeMethodParameterType(string description)
        {
            this.description = description;
        }

        public static NativeMethodParameterType AdaptToTypeHandleByValue { get; } = new NativeMethodParameterType("adapt to type, handle by value");

        public static NativeMethodParameterType MakeArrayDataPointer(NIType elementArrayType) => new NativeMethodParameterType("array data pointer of " + elementArrayType);

        internal static NativeMethodParameterType Of(NIType type) => new NativeMethodParameterType(type.ToString());

        public override string ToString() => description;
    }

    public sealed class NativeMethodParameter
    {
        internal NativeMethodParameter(NativeMethodParameterType type, string name, NIParameterPassingRule inputRule, NIParameterPassingRule outputRule)
        {
            Type = type;
            Name = name;
            InputRule = inputRule;
            OutputRule = outputRule;
        }

        public NativeMethodParameterType Type { get; }

        public string Name { get; }

        public NIParameterPassingRule InputRule { get; }

        public NIParameterPassingRule OutputRule { get; }
    }

    public sealed class NativeMethodTypeBuilder
    {
        private readonly List<NativeMethodParameter> parameters = new List<NativeMethodParameter>();

        public NativeMethodTypeBuilder(string entryPoint, string libraryPath)
        {
            EntryPoint = entryPoint;
            LibraryPath = libraryPath;
        }

        public string EntryPoint { get; }

        public string LibraryPath { get; }

        public CallingConvention NativeCallingConvention { get; set; }

        public bool SpecifyPathOnDiagram { get; set; }

        public NativeMethodThreadingRestriction ThreadingRestriction { get; set; }

        public string ReserveCallbackMethodName { get; set; }

        public string UnreserveCallbackMethodName { get; set; }

        public string AbortCallbackMethodName { get; set; }

        public NativeMethodErrorCheckingLevel ErrorCheckingLevel { get; set; }

        public NativeMethodStringEncoding StringEncoding { get; set; }

        public NIType ReturnType { get; set; }

        /// <summary>Adds a parameter that the method reads and hands back.</summary>
        public void AddParameter(NativeMethodParameterType type, string name) => AddParameter(type, name, NIParameterPassingRule.Read, NIParameterPassingRule.Read);

        public void AddParameter(NIType type, string name, NIParameterPassingRule inputRule, NIParameterPassingRule outputRule) =>
            AddParameter(NativeMethodParameterType.Of(type), name, inputRule, outputRule);

        public void AddParameter(NativeMethodParameterType type, string name, NIParameterPassingRule inputRule, NIParameterPassingRule outputRule) =>
            parameters.Add(new NativeMethodParameter(type, name, inputRule, outputRule));

        public NativeMethodType CreateType() => new NativeMethodType(this, parameters.ToList());
    }

    /// <summary>The type of a call into a native library, as its builder had it when the type was made.</summary>
    public sealed class NativeMethodType
    {
        internal NativeMethodType(NativeMethodTypeBuilder builder, IReadOnlyList<NativeMethodParameter> parameters)
        {
            EntryPoint = builder.EntryPoint;
            LibraryPath = builder.LibraryPath;
            CallingConvention = builder.NativeCallingConvention;
            StringEncoding = builder.StringEncoding;
            ErrorCheckingLevel = builder.ErrorCheckingLevel;
            ReturnType = builder.ReturnType;
            Parameters = parameters;
        }

        public string EntryPoint { get; }

        public string LibraryPath { get; }

        public CallingConvention CallingConvention { get; }

        public NativeMethodStringEncoding StringEncoding { get; }

        public NativeMethodErrorCheckingLevel ErrorCheckingLevel { get; }

        public NIType ReturnType { get; }

        public IReadOnlyList<NativeMethodParameter> Parameters { get; }

        public ExtendedQualifiedName GetExtendedQualifiedName() => new ExtendedQualifiedName(new QualifiedName(LibraryPath, EntryPoint));
    }
}

namespace NationalInstruments.NativeTarget.VI.Dfir
{
    using NationalInstruments.Dfir;

    public static class ThisApplicationReferenceConstantLegacyHelper
    {
        /// <summary>Puts a node that gets the running application's reference on the diagram; hands back its output.</summary>
        public static Terminal CreateThisApplicationReferenceGet(Diagram diagram) => new ThisApplicationReference(diagram).OutputTerminal;
    }
}
