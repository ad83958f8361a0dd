// Stands in for the host framework's data types (NationalInstruments.DataTypes): a type value that is either
// unset or a named function type, the factory that defines function types, its text form (used to store it in
// XML), and the owners of a data type.
using System;
using NationalInstruments.SourceModel;

namespace NationalInstruments.DataTypes
{
    /// <summary>A data type: unset (the default) or a function type with a user-defined name.</summary>
    public struct NIType : IEquatable<NIType>
    {
        private const string FunctionWord = "function ";
        private const string StaticWord = "static ";
        private readonly string functionName;
        private readonly bool isStatic;

        internal NIType(string functionName, bool isStatic)
        {
            this.functionName = functionName;
            this.isStatic = isStatic;
        }

        public static NIType Unset => default(NIType);

        public bool IsStatic => isStatic;

        public static bool operator ==(NIType left, NIType right) => left.Equals(right);

        public static bool operator !=(NIType left, NIType right) => !left.Equals(right);

        /// <summary>Reads the text that <see cref="ToString"/> writes.</summary>
        public static NIType Parse(string text)
        {
            if (string.IsNullOrEmpty(text) || text == "Unset")
            {
                return Unset;
            }
            var isStatic = text.StartsWith(StaticWord, StringComparison.Ordinal);
            var rest = isStatic ? text.Substring(StaticWord.Length) : text;
            if (!rest.StartsWith(FunctionWord, StringComparison.Ordinal) || !rest.EndsWith("()", StringComparison.Ordinal))
            {
                throw new FormatException($"'{text}' is not a data type.");
            }
            return new NIType(rest.Substring(FunctionWord.Length, rest.Length - FunctionWord.Length - 2), isStatic);
        }

        public bool IsUnset() => functionName == null;

        public string GetUserDefinedName() => functionName ?? string.Empty;

        public bool Equals(NIType other) => functionName == other.functionName && isStatic == other.isStatic;

        public override bool Equals(object obj) => obj is NIType other && Equals(other);

        public override int GetHashCode() => (functionName ?? string.Empty).GetHashCode() ^ (isStatic ? 1 : 0);

        public override string ToString() => IsUnset() ? "Unset" : (isStatic ? StaticWord : string.Empty) + FunctionWord + functionName + "()";
    }

    public static class NITypes
    {
        public static NITypeFactory Factory { get; } = new NITypeFactory();
    }

    public sealed class NITypeFactory
    {
        public NIFunctionBuilder DefineFunction(string name) => new NIFunctionBuilder(name);
    }

    public sealed class NIFunctionBuilder
    {
        private readonly string name;

        internal NIFunctionBuilder(string name)
        {
            this.name = name;
        }

        public bool IsStatic { get; set; }

        public NIType CreateType() => new NIType(name, IsStatic);
    }

    /// <summary>An element that owns data types, one per property symbol.</summary>
    public interface IDataTypeReferenceOwner
    {
        void SetOwnedDataType(NIType dataType, PropertySymbol symbol);

        NIType GetOwnedDataType(PropertySymbol symbol);
    }
}
