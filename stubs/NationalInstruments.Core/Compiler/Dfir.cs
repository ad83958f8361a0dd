// Stands in for the host framework's DFIR (NationalInstruments.Dfir), the graph a definition compiles to. It keeps
// what is built so that a caller can read it back and computes nothing: a root (its name, runtime type, build spec,
// source model ids, named attributes, messages, reflector and dependencies) and its block diagram; nodes on a
// diagram (frames holding a diagram of their own for a code procedure, method calls with a terminal per parameter
// and error terminals, constants, the application reference) with their terminals, and the wires between terminals.
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Compiler;

namespace NationalInstruments.Dfir
{
    public sealed class DfirRoot
    {
        private readonly Dictionary<string, object> attributes = new Dictionary<string, object>();
        private readonly List<ExistenceDependency> dependencies = new List<ExistenceDependency>();

        private DfirRoot(CompilableDefinitionName name)
        {
            Name = name;
            BlockDiagram = new Diagram(this);
        }

        public CompilableDefinitionName Name { get; }

        public Diagram BlockDiagram { get; }

        public DfirRootRuntimeType RuntimeType { get; set; }

        public BuildSpec BuildSpec { get; } = BuildSpec.Default;

        public IList<object> SourceModelIds { get; } = new List<object>();

        public MocReflector Reflector { get; set; }

        public List<DfirMessage> Messages { get; } = new List<DfirMessage>();

        public List<DfirMessage> ErrorsToReflect { get; } = new List<DfirMessage>();

        public IReadOnlyList<ExistenceDependency> Dependencies => dependencies;

        public static DfirRoot Create(CompilableDefinitionName name) => new DfirRoot(name);

        public void SetSourceModelIds(ExtendedQualifiedName name) => SourceModelIds.Add(name);

        public void AddDependencies(DfirRoot dependent, IEnumerable<ExistenceDependency> added)
        {
            foreach (var dependency in added)
            {
                dependency.Dependent = dependent;
                dependencies.Add(dependency);
            }
        }

        public CompileMetadata GetCompileMetadata() => new CompileMetadata(RuntimeType);

        public AttributeToken<T> GetOrCreateNamedAttributeToken<T>(AttributeDescriptor descriptor) => new AttributeToken<T>(descriptor.Name);

        public T GetAttribute<T>(AttributeToken<T> token) => attributes.TryGetValue(token.Name, out var value) ? (T)value : default(T);

        public void SetAttribute<T>(AttributeToken<T> token, T value) => attributes[token.Name] = value;
    }

    /// <summary>The kind of runtime a root compiles for; compile handlers tell by it which roots they handle.</summary>
    public sealed class DfirRootRuntimeType
    {
        public DfirRootRuntimeType(string name)
        {
            Name = name;
        }

        public static DfirRootRuntimeType FunctionType { get; } = new DfirRootRuntimeType("Function");

        public string Name { get; }

        public override string ToString() => Name;
    }

    public sealed class AttributeDescriptor
    {
        public AttributeDescriptor(string name, bool copyable)
        {
            Name = name;
            Copyable = copyable;
        }

        public string Name { get; }

        public bool Copyable { get; }
    }

    public sealed class AttributeToken<T>
    {
        internal AttributeToken(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>The name of a definition a root depends on, and the build spec it is compiled under for it.</summary>
    public sealed class DfirDependencyName
    {
        private DfirDependencyName(ExtendedQualifiedName name, BuildSpec buildSpec)
        {
            Name = name;
            BuildSpec = buildSpec;
        }

        public ExtendedQualifiedName Name { get; }

        public BuildSpec BuildSpec { get; }

        public CompileSpecification CompileSpecification => new CompileSpecification(Name.CreateCompilableDefinitionName(), BuildSpec);

        public static DfirDependencyName CreateFromExtendedQualifiedName(ExtendedQualifiedName name, BuildSpec buildSpec) => new DfirDependencyName(name, buildSpec);

        public override string ToString() => Name.ToString();
    }

    /// <summary>A dependency on a definition's being there (compiled) with the root.</summary>
    public sealed class ExistenceDependency
    {
        public ExistenceDependency(DfirDependencyName name)
        {
            Name = name;
        }

        public DfirDependencyName Name { get; }

        public DfirRoot Dependent { get; internal set; }
    }

    public static class DfirDependencyExtensions
    {
        public static IEnumerable<CompileSpecification> SelectCompileSpecifications(this IEnumerable<ExistenceDependency> dependencies) =>
            dependencies.Select(d => d.Name.CompileSpecification);
    }

    public sealed class Diagram
    {
        internal Diagram(DfirRoot root)
        {
            Root = root;
        }

        public DfirRoot Root { get; }

        public IList<object> SourceModelIds => Root.SourceModelIds;

        public List<Node> Nodes { get; } = new List<Node>();

        public List<Wire> Wires { get; } = new List<Wire>();
    }

    public abstract class Node
    {
        private readonly List<Terminal> terminals = new List<Terminal>();

        protected Node(Diagram parentDiagram)
        {
            ParentDiagram = parentDiagram;
            parentDiagram.Nodes.Add(this);
        }

        public Diagram ParentDiagram { get; }

        public IReadOnlyList<Terminal> Terminals => terminals;

        protected Terminal AddTerminal(string name, bool isInput)
        {
            var terminal = new Terminal(this, name, isInput);
            terminals.Add(terminal);
            return terminal;
        }
    }

    public sealed class Terminal
    {
        internal Terminal(Node owner, string name, bool isInput)
        {
            Owner = owner;
            Name = name;
            IsInput = isInput;
        }

        public Node Owner { get; }

        public string Name { get; }

        public bool IsInput { get; }

        public List<Wire> Wires { get; } = new List<Wire>();
    }

    public sealed class Wire
    {
        internal Wire(Terminal source, Terminal sink, IList<object> sourceModelIds)
        {
            Source = source;
            Sink = sink;
            SourceModelIds = sourceModelIds;
        }

        public Terminal Source { get; }

        public Terminal Sink { get; }

        public IList<object> SourceModelIds { get; }
    }

    public static class WiringHelpers
    {
        /// <summary>Wires the source terminal to the sink, on the sink's diagram.</summary>
        public static Wire WireTogether(Terminal source, Terminal sink, IList<object> sourceModelIds)
        {
            var wire = new Wire(source, sink, sourceModelIds);
            sink.Owner.ParentDiagram.Wires.Add(wire);
            source.Wires.Add(wire);
            sink.Wires.Add(wire);
            return wire;
        }
    }

    /// <summary>The procedures of compiled code that a frame holds.</summary>
    public enum CodeProcedure
    {
        ProcedureTaskDeploy,
        ProcedureTaskUnload
    }

    /// <summary>A node whose own diagram is the code of a procedure.</summary>
    public sealed class Frame : Node
    {
        internal Frame(Diagram parentDiagram, CodeProcedure procedure)
            : base(parentDiagram)
        {
            Procedure = procedure;
            Diagram = new Diagram(parentDiagram.Root);
        }

        public CodeProcedure Procedure { get; }

        public Diagram Diagram { get; }
    }

    public static class CodeProcedureFactory
    {
        public static Frame CreateFrame(Diagram diagram, CodeProcedure procedure) => new Frame(diagram, procedure);
    }

    public sealed class Constant : Node
    {
        private Constant(Diagram diagram, object value)
            : base(diagram)
        {
            Value = value;
            OutputTerminal = AddTerminal("value", false);
        }

        public object Value { get; }

        public Terminal OutputTerminal { get; }

        public static Constant Create(Diagram diagram, object value) => new Constant(diagram, value);
    }

    /// <summary>Gets a reference to the application the code runs in.</summary>
    public sealed class ThisApplicationReference : Node
    {
        internal ThisApplicationReference(Diagram diagram)
            : base(diagram)
        {
            OutputTerminal = AddTerminal("application reference", false);
        }

        public Terminal OutputTerminal { get; }
    }

    /// <summary>
    /// A call of a native method: an "error in" terminal, then for each parameter an input terminal named as the parameter
    /// when the method hands nothing back through it, else a "NAME in" and a "NAME out" terminal, then "error out".
    /// </summary>
    public sealed class MethodCall : Node
    {
        private MethodCall(Diagram diagram, NativeMethodType type, CompilableDefinitionName name)
            : base(diagram)
        {
            Type = type;
            Name = name;
            ErrorInTerminal = AddTerminal("error in", true);
            foreach (var parameter in type.Parameters)
            {
                if (parameter.OutputRule == DataTypes.NIParameterPassingRule.Unused)
                {
                    AddTerminal(parameter.Name, true);
                }
                else
                {
                    AddTerminal(parameter.Name + " in", true);
                    AddTerminal(parameter.Name + " out", false);
                }
            }
            ErrorOutTerminal = AddTerminal("error out", false);
        }

        public NativeMethodType Type { get; }

        public CompilableDefinitionName Name { get; }

        public Terminal ErrorInTerminal { get; }

        public Terminal ErrorOutTerminal { get; }

        public static MethodCall CreateWithErrorTerminals(Diagram diagram, NativeMethodType type, CompilableDefinitionName name) => new MethodCall(diagram, type, name);

        public Terminal GetTerminal(string name) => Terminals.First(t => t.Name == name);
    }
}
