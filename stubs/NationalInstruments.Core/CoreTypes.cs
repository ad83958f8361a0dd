// Stands in for the host framework's NationalInstruments.Core basics: binding keywords (a name with an
// optional namespace, compared by value), flag defaults, query results, qualified names (compared by value) and long-path helpers
// (names, directories, comparing paths, files that exist, files of a directory).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NationalInstruments.Core
{
    public sealed class BindingKeyword : IEquatable<BindingKeyword>
    {
        public BindingKeyword(string localName, string namespaceName = "")
        {
            LocalName = localName;
            Namespace = namespaceName ?? string.Empty;
        }

        public string LocalName { get; }

        public string Namespace { get; }

        public static implicit operator BindingKeyword(string localName) => new BindingKeyword(localName);

        public static bool operator ==(BindingKeyword left, BindingKeyword right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(BindingKeyword left, BindingKeyword right) => !(left == right);

        public bool Equals(BindingKeyword other) => other is object && other.LocalName == LocalName && other.Namespace == Namespace;

        public override bool Equals(object obj) => Equals(obj as BindingKeyword);

        public override int GetHashCode() => (LocalName ?? string.Empty).GetHashCode() ^ Namespace.GetHashCode();

        public override string ToString() => Namespace.Length == 0 ? LocalName : "{" + Namespace + "}" + LocalName;
    }

    public static class FlagsObject<T>
        where T : struct
    {
        public static readonly T None = default(T);
    }

    /// <summary>What a service query found: no item, one, or several.</summary>
    public sealed class QueryResult<T> : IEnumerable<T>
    {
        private readonly List<T> items;

        public QueryResult(T item)
        {
            items = item == null ? new List<T>() : new List<T> { item };
        }

        public QueryResult(IEnumerable<T> items)
        {
            this.items = items.Where(i => i != null).ToList();
        }

        public static QueryResult<T> Empty => new QueryResult<T>(Enumerable.Empty<T>());

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class QualifiedName
    {
        public QualifiedName(params string[] parts)
        {
            Parts = parts;
        }

        public static QualifiedName Empty { get; } = new QualifiedName();

        public IReadOnlyList<string> Parts { get; }

        public string Last => Parts.Count == 0 ? string.Empty : Parts[Parts.Count - 1];

        public static bool operator ==(QualifiedName left, QualifiedName right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(QualifiedName left, QualifiedName right) => !(left == right);

        public override bool Equals(object obj) => obj is QualifiedName other && Parts.SequenceEqual(other.Parts);

        public override int GetHashCode() => ToString().GetHashCode();

        public override string ToString() => string.Join("\\", Parts);

        /// <summary>The name as the user reads it: its parts joined by "\\".</summary>
        public string ToUserVisibleString() => ToString();
    }
}

namespace NationalInstruments.Core.IO
{
    public static class LongPathFile
    {
        public static bool Exists(string path) => File.Exists(path);
    }

    public static class LongPathDirectory
    {
        public static string[] GetFiles(string path, string searchPattern, SearchOption searchOption) => Directory.GetFiles(path, searchPattern, searchOption);
    }

    public static class LongPath
    {
        public static string GetFileNameWithoutExtension(string path) => Path.GetFileNameWithoutExtension(path);

        public static string GetFileName(string path) => Path.GetFileName(path);

        /// <summary>Whether two paths name the same file: compared in full, ignoring case as the host's file system does.</summary>
        public static bool PathNameEquals(string left, string right) => string.Equals(Path.GetFullPath(left), Path.GetFullPath(right), StringComparison.OrdinalIgnoreCase);

        public static string GetDirectoryName(string path) => Path.GetDirectoryName(path);

        public static bool IsPathRooted(string path) => Path.IsPathRooted(path);

        public static char[] GetInvalidFileNameChars() => Path.GetInvalidFileNameChars();

        public static string Combine(string path, string otherPath) => Path.Combine(path, otherPath);

        public static string GetExtension(string path) => Path.GetExtension(path);

        /// <summary>The path as the host's long-path file functions take it (the same path here).</summary>
        public static string EnsureLongPathCompatible(string path) => path;

        /// <summary>Compares two paths as the file system names them (ignoring case and a trailing separator).</summary>
        public static int PathNameCompare(string path, string otherPath) =>
            string.Compare(Normalize(path), Normalize(otherPath), StringComparison.OrdinalIgnoreCase);

        /// <summary>Whether the path lies under the directory.</summary>
        public static bool IsPathInDirectory(string path, string directory) =>
            Normalize(path).StartsWith(Normalize(directory) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);

        private static string Normalize(string path) => Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
    }
}
