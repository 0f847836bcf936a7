// Script# stand-in: the compiler. Compiles every .cs under src/ with the declarations in
// stubs/ScriptSharp and no .NET library, fails on any C# error, then writes one script per folder
// of src/ for the C# that the project uses, by Script#'s rules, and ss.js, the runtime helpers.
// Usage: Compiler <src> <declarations> <output folder>
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

var src = Path.GetFullPath(args[0]);
var files = Directory.GetFiles(src, "*.cs", SearchOption.AllDirectories).Concat(Directory.GetFiles(args[1], "*.cs"));
var trees = files.Select(f => CSharpSyntaxTree.ParseText(File.ReadAllText(f), path: Path.GetFullPath(f))).ToList();
var comp = CSharpCompilation.Create("Scripts", trees, null, new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
var errors = comp.GetDiagnostics().Where(d => d.Severity == DiagnosticSeverity.Error).ToList();
errors.ForEach(Console.Error.WriteLine);
if (errors.Count > 0) return 1;

Directory.CreateDirectory(args[2]);
var now = DateTime.UtcNow;
void Write(string name, string text)
{
  var file = Path.Combine(args[2], name);
  File.WriteAllText(file, text);
  File.SetLastWriteTimeUtc(file, now);
}
// This runtime has only five helpers, far fewer than Script#'s own runtime script.
Write("ss.js", $$"""
  window.ScriptVersion = {{new DateTimeOffset(now).ToUnixTimeMilliseconds()}};
  var ss = {
    ns: n => n.split('.').reduce((o, k) => k ? (o[k] = o[k] || {}) : o, window),
    bind: (o, n) => o[n].bind(o),
    dict: (...a) => { const d = {}; for (let i = 0; i < a.length; i += 2) d[a[i]] = a[i + 1]; return d; },
    pairs: d => Object.keys(d).map(k => ({ key: k, value: d[k] })),
    format: (f, ...a) => f.replace(/\{(\d+)\}/g, (m, i) => a[i])
  };

  """);
foreach (var folder in trees.Where(t => t.FilePath.StartsWith(src)).GroupBy(t => t.FilePath.Substring(src.Length + 1).Split('/')[0]))
  Write(folder.Key + ".js", new Js(comp, src).Script(folder));
return 0;

class Js(CSharpCompilation comp, string src)
{
  static readonly JsonSerializerOptions Relaxed = new() { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
  SemanticModel m;

  public string Script(IEnumerable<SyntaxTree> trees)
  {
    var classes = trees.SelectMany(t => t.GetRoot().DescendantNodes().OfType<ClassDeclarationSyntax>()
        .Select(c => (c, s: comp.GetSemanticModel(t).GetDeclaredSymbol(c))))
      .Where(x => A(x.s, "Imported") == null).OrderBy(x => Depth(x.s)).ToList();
    var defs = ""; var inits = "";
    foreach (var (c, t) in classes)
    {
      m = comp.GetSemanticModel(c.SyntaxTree);
      var extends = t.BaseType.SpecialType == SpecialType.System_Object ? "" : " extends " + TypeRef(t.BaseType);
      var ns = A(t, "IgnoreNamespace") != null || t.ContainingNamespace.IsGlobalNamespace ? "" : t.ContainingNamespace.ToDisplayString();
      // Emits an ES class for each C# class, while Script# builds classes from constructor
      // functions and prototypes and registers them with its runtime.
      defs += $"ss.ns('{ns}').{t.Name} = class {t.Name}{extends} {{\n";
      var ctor = c.Members.OfType<ConstructorDeclarationSyntax>().FirstOrDefault(k => !k.Modifiers.Any(SyntaxKind.StaticKeyword));
      defs += "constructor(" + (ctor == null ? "" : Params(ctor.ParameterList)) + ") {\n" + (extends == "" ? "" : "super();\n")
        + Fields(c, false, "this") + (ctor == null ? "" : Body(ctor.Body)[2..^1]) + "}\n";
      foreach (var x in c.Members.OfType<MethodDeclarationSyntax>().Where(x => x.Body != null || x.ExpressionBody != null))
        defs += Static(x.Modifiers) + Name(m.GetDeclaredSymbol(x)) + "(" + Params(x.ParameterList) + ") " + Body(x.Body, x.ExpressionBody) + "\n";
      // Only the first accessor becomes a getter, and any other accessor is dropped, while Script#
      // emits get_ and set_ methods for a property.
      foreach (var x in c.Members.OfType<PropertyDeclarationSyntax>())
        defs += Static(x.Modifiers) + "get " + Name(m.GetDeclaredSymbol(x)) + "() " + Body(x.AccessorList.Accessors[0].Body) + "\n";
      defs += "};\n";
      inits += Fields(c, true, TypeRef(t));
      var cctor = c.Members.OfType<ConstructorDeclarationSyntax>().FirstOrDefault(k => k.Modifiers.Any(SyntaxKind.StaticKeyword));
      if (cctor != null) inits += Body(cctor.Body) + "\n";
    }
    return defs + inits;
  }

  static int Depth(ITypeSymbol t) => t.BaseType == null ? 0 : 1 + Depth(t.BaseType);
  static string Static(SyntaxTokenList mods) => mods.Any(SyntaxKind.StaticKeyword) ? "static " : "";

  // Field initializers, or the field type's default value; constants are inlined where used.
  string Fields(ClassDeclarationSyntax c, bool statics, string owner) => string.Concat(c.Members.OfType<FieldDeclarationSyntax>()
    .Where(f => f.Modifiers.Any(SyntaxKind.StaticKeyword) == statics && !f.Modifiers.Any(SyntaxKind.ConstKeyword))
    .SelectMany(f => f.Declaration.Variables).Select(v =>
    {
      var s = (IFieldSymbol)m.GetDeclaredSymbol(v);
      var init = v.Initializer != null ? E(v.Initializer.Value)
        : s.Type.SpecialType == SpecialType.System_Boolean ? "false" : s.Type.SpecialType == SpecialType.System_Int32 ? "0" : "null";
      return $"{owner}.{Name(s)} = {init};\n";
    }));

  static AttributeData A(ISymbol s, string name) => s.GetAttributes().FirstOrDefault(a => a.AttributeClass.Name == name + "Attribute");
  static string Arg(ISymbol s, string name) => A(s, name)?.ConstructorArguments[0].Value as string;

  static string Name(ISymbol s)
  {
    if (s is IMethodSymbol { AssociatedSymbol: { } p }) s = p;
    if (Arg(s, "ScriptName") is { } n) return n;
    if (A(s, "PreserveCase") != null) return s.Name;
    return s.Name.All(char.IsUpper) ? s.Name.ToLower() : char.ToLower(s.Name[0]) + s.Name[1..];
  }

  string TypeRef(ITypeSymbol t)
  {
    if (Arg(t, "ScriptName") is { } n) return n;
    var own = t.Locations.Any(l => l.SourceTree?.FilePath.StartsWith(src) == true);
    return !own || A(t, "Imported") != null || A(t, "IgnoreNamespace") != null || t.ContainingNamespace.IsGlobalNamespace
      ? t.Name : t.ContainingNamespace.ToDisplayString() + "." + t.Name;
  }

  static string Params(BaseParameterListSyntax ps) =>
    string.Join(", ", ps.Parameters.Select(p => (p.Modifiers.Any(SyntaxKind.ParamsKeyword) ? "..." : "") + p.Identifier.Text));

  string Body(BlockSyntax b, ArrowExpressionClauseSyntax arrow = null) =>
    b == null ? "{\nreturn " + E(arrow.Expression) + ";\n}" : "{\n" + string.Concat(b.Statements.Select(s => S(s) + "\n")) + "}";

  /// <summary>
  /// Any other statement, such as for, do or switch, makes this stub throw, while Script# compiles
  /// them; a try keeps only its first catch block, with no exception variable.
  /// </summary>
  string S(StatementSyntax s) => s switch
  {
    BlockSyntax b => Body(b),
    ExpressionStatementSyntax x => E(x.Expression) + ";",
    LocalDeclarationStatementSyntax l => "let " + string.Join(", ", l.Declaration.Variables.Select(v =>
      v.Identifier.Text + (v.Initializer == null ? "" : " = " + E(v.Initializer.Value)))) + ";",
    ReturnStatementSyntax r => "return" + (r.Expression == null ? "" : " " + E(r.Expression)) + ";",
    IfStatementSyntax i => $"if ({E(i.Condition)}) {S(i.Statement)}" + (i.Else == null ? "" : " else " + S(i.Else.Statement)),
    WhileStatementSyntax w => $"while ({E(w.Condition)}) {S(w.Statement)}",
    // A Dictionary is walked as its key and value pairs.
    ForEachStatementSyntax f => $"for (let {f.Identifier.Text} of " + (m.GetTypeInfo(f.Expression).Type.Name == "Dictionary"
      ? $"ss.pairs({E(f.Expression)})" : E(f.Expression)) + ") " + S(f.Statement),
    TryStatementSyntax t => "try " + Body(t.Block) + " catch " + Body(t.Catches[0].Block),
    ContinueStatementSyntax => "continue;",
    _ => throw new NotSupportedException(s.Kind() + " at " + s.GetLocation().GetLineSpan())
  };

  string E(ExpressionSyntax x)
  {
    var c = m.GetConstantValue(x);
    if (c.HasValue)
      return c.Value is string or null ? JsonSerializer.Serialize(c.Value, Relaxed) : c.Value is bool b ? (b ? "true" : "false") : Convert.ToString(c.Value, System.Globalization.CultureInfo.InvariantCulture);
    switch (x)
    {
      case ParenthesizedExpressionSyntax p: return "(" + E(p.Expression) + ")";
      case CastExpressionSyntax k: return E(k.Expression);
      case ThisExpressionSyntax: return "this";
      case TypeOfExpressionSyntax t: return TypeRef(m.GetTypeInfo(t.Type).Type);
      case AssignmentExpressionSyntax a: return $"{E(a.Left)} {a.OperatorToken.Text} {E(a.Right)}";
      case BinaryExpressionSyntax b:
        var op = b.OperatorToken.Text;
        // == is ===, but x == null stays, so that it also matches undefined.
        if (op is "==" or "!=" && !IsNull(b.Left) && !IsNull(b.Right)) op += "=";
        return $"{E(b.Left)} {op} {E(b.Right)}";
      case PrefixUnaryExpressionSyntax u: return u.OperatorToken.Text + E(u.Operand);
      case PostfixUnaryExpressionSyntax u: return E(u.Operand) + u.OperatorToken.Text;
      case ConditionalExpressionSyntax q: return $"{E(q.Condition)} ? {E(q.WhenTrue)} : {E(q.WhenFalse)}";
      case ElementAccessExpressionSyntax a: return $"{E(a.Expression)}[{E(a.ArgumentList.Arguments[0].Expression)}]";
      case ArrayCreationExpressionSyntax a: return "[" + string.Join(", ", a.Initializer.Expressions.Select(E)) + "]";
      case AnonymousFunctionExpressionSyntax f: return Lambda(f);
      case BaseObjectCreationExpressionSyntax o: return New(o);
      case InvocationExpressionSyntax i: return Call(i);
      case IdentifierNameSyntax or GenericNameSyntax or MemberAccessExpressionSyntax: return Member(x);
    }
    throw new NotSupportedException(x.Kind() + " at " + x.GetLocation().GetLineSpan());
  }

  bool IsNull(ExpressionSyntax x) => m.GetConstantValue(x) is { HasValue: true, Value: null };

  // Anonymous methods and lambdas keep this.
  string Lambda(AnonymousFunctionExpressionSyntax f) => "(" + f switch
  {
    SimpleLambdaExpressionSyntax s => s.Parameter.Identifier.Text,
    ParenthesizedLambdaExpressionSyntax p => Params(p.ParameterList),
    _ => Params(((AnonymousMethodExpressionSyntax)f).ParameterList ?? SyntaxFactory.ParameterList()),
  } + ") => " + (f.Body is BlockSyntax b ? Body(b) : E((ExpressionSyntax)f.Body));

  string Receiver(ISymbol s, ExpressionSyntax x) =>
    s.IsStatic ? TypeRef(s.ContainingType) : x is MemberAccessExpressionSyntax a ? E(a.Expression) : "this";

  string Member(ExpressionSyntax x)
  {
    var s = m.GetSymbolInfo(x).Symbol;
    if (s is ITypeSymbol t) return TypeRef(t);
    if (s is ILocalSymbol or IParameterSymbol) return s.Name;
    var r = Receiver(s, x);
    if (Arg(s, "ScriptAlias") is { } alias) return Template(alias, r, [], false);
    // A method group bound to its object becomes a delegate.
    if (s is IMethodSymbol && !s.IsStatic) return $"ss.bind({r}, '{Name(s)}')";
    return r + "." + Name(s);
  }

  List<string> Args(IMethodSymbol s, ArgumentListSyntax list)
  {
    var args = list?.Arguments.Select(a => E(a.Expression)).ToList() ?? [];
    // A params array passed as an array is spread into the arguments.
    if (s.Parameters.Length > 0 && s.Parameters[^1].IsParams && args.Count == s.Parameters.Length
        && m.GetTypeInfo(list.Arguments[^1].Expression).Type is IArrayTypeSymbol)
      args[^1] = "..." + args[^1];
    return args;
  }

  string Call(InvocationExpressionSyntax i)
  {
    var s = (IMethodSymbol)m.GetSymbolInfo(i).Symbol;
    var args = Args(s, i.ArgumentList);
    if (s.ContainingType.Name == "Script" && s.Name == "Literal")
      return Template((string)m.GetConstantValue(i.ArgumentList.Arguments[0].Expression).Value, null,
        i.ArgumentList.Arguments.Skip(1).Select(a => E(a.Expression)).ToList(), false);
    if (s.MethodKind == MethodKind.DelegateInvoke) return E(i.Expression) + "(" + string.Join(", ", args) + ")";
    if (s.ReducedFrom != null)
    {
      args.Insert(0, E(((MemberAccessExpressionSyntax)i.Expression).Expression));
      s = s.ReducedFrom;
    }
    var r = Receiver(s, i.Expression);
    return Arg(s, "ScriptAlias") is { } alias ? Template(alias, r, args, true) : $"{r}.{Name(s)}({string.Join(", ", args)})";
  }

  string New(BaseObjectCreationExpressionSyntax o)
  {
    var t = (INamedTypeSymbol)m.GetTypeInfo(o).Type;
    if (t.TypeKind == TypeKind.Delegate) return E(o.ArgumentList.Arguments[0].Expression);
    var s = (IMethodSymbol)m.GetSymbolInfo(o).Symbol;
    var args = Args(s, o.ArgumentList);
    var r = Arg(s, "ScriptAlias") is { } alias ? Template(alias, null, args, true) : $"new {TypeRef(t)}({string.Join(", ", args)})";
    if (o.Initializer == null) return r;
    return $"Object.assign({r}, {{ " + string.Join(", ", o.Initializer.Expressions.Cast<AssignmentExpressionSyntax>()
      .Select(a => Name(m.GetSymbolInfo(a.Left).Symbol) + ": " + E(a.Right))) + " })";
  }

  // A template names the receiver {this}, the arguments {0}, {1} and all of them {*}. A plain name
  // stands for the member itself.
  static string Template(string t, string r, List<string> args, bool call)
  {
    if (!t.Contains('{')) return call ? t + "(" + string.Join(", ", args) + ")" : t;
    return "(" + Regex.Replace(t, @"\{(this|\*|\d+)\}", g => g.Groups[1].Value switch
    {
      "this" => r,
      "*" => string.Join(", ", args),
      var n => args[int.Parse(n)]
    }) + ")";
  }
}
