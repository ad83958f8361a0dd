// Stands in for the host framework's data types (NationalInstruments.DataTypes): a type value that is either
// unset, a named function type or a plain data type (those that native calls pass: Int32, an array of bytes; the type
// of a recorded value), the factory that defines function types, its text form (used to store it in XML), and the owners of a data type.
using System;
using NationalInstruments.SourceModel;

namespace NationalInstruments.DataTypes
{
    /// <summary>A data type: unset (the default), a function type with a user-defined name, or a plain data type.</summary>
    public struct NIType : IEquatable<NIType>
    {
        private const string FunctionWord = "function ";
        private const string StaticWord = "static ";
        private readonly string functionName;
        private readonly bool isStatic;
        private readonly string plainTypeName;

        internal NIType(string functionName, bool isStatic)
        {
            this.functionName = functionName;
            this.isStatic = isStatic;
            plainTypeName = null;
        }

        internal NIType(string plainTypeName)
        {
            functionName = null;
            isStatic = false;
            this.plainTypeName = plainTypeName;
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

        public bool IsUnset() => functionName == null && plainTypeName == null;

        public string GetUserDefinedName() => functionName ?? string.Empty;

        public bool Equals(NIType other) => functionName == other.functionName && isStatic == other.isStatic && plainTypeName == other.plainTypeName;

        public override bool Equals(object obj) => obj is NIType other && Equals(other);

        public override int GetHashCode() => (functionName ?? plainTypeName ?? string.Empty).GetHashCode() ^ (isStatic ? 1 : 0);

        public override string ToString() => plainTypeName ?? (IsUnset() ? "Unset" : (isStatic ? StaticWord : string.Empty) + FunctionWord + functionName + "()");
    }

    public static class NITypes
    {
        public static NITypeFactory Factory { get; } = new NITypeFactory();

        public static NIType Int32 { get; } = new NIType("Int32");

        public static NIType UInt8Array1D { get; } = new NIType("UInt8[]");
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
