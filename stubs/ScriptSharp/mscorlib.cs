// Script# stand-in: declarations of the Script# mscorlib members that src/ calls. Declared only:
// no logic. A member's JavaScript name is its name camelCased, unless [ScriptName] or
// [ScriptAlias] says otherwise ({this} is the receiver, {0}, {1} the arguments, {*} all of them).
using System.Runtime.CompilerServices;

namespace System
{
  /// <summary>
  /// Object declares no members here, unlike the platform's Object, which has ToString, so code
  /// built against this stub cannot call ToString or the other Object members.
  /// </summary>
  public class Object { }
  public abstract class ValueType { }
  public struct Void { }
  public struct Boolean { }
  public struct Int32 { }
  public struct Double { }
  public struct IntPtr { }
  public class Attribute { }
  public sealed class ParamArrayAttribute : Attribute { }
  public abstract class Array { }
  public abstract class Delegate { }
  public abstract class MulticastDelegate : Delegate { }
  public class Exception { }
  public abstract class Type { public extern string Name { get; } }
  public struct RuntimeTypeHandle { }

  public delegate void Action();
  public delegate void Action<T>(T a);
  public delegate void Action<T1, T2>(T1 a, T2 b);
  public delegate void Action<T1, T2, T3>(T1 a, T2 b, T3 c);
  public delegate void Action<T1, T2, T3, T4>(T1 a, T2 b, T3 c, T4 d);
  public delegate TResult Func<TResult>();
  public delegate TResult Func<T1, T2, TResult>(T1 a, T2 b);
  public delegate string StringReplaceCallback(string match);

  public sealed class String
  {
    public extern int Length { get; }
    public extern int IndexOf(string s);
    public extern int LastIndexOf(string s);
    public extern string Substr(int start);
    public extern string Substr(int start, int length);
    public extern string Trim();
    [ScriptName("replace")] public extern string ReplaceRegex(RegularExpression rx, string with);
    [ScriptName("replace")] public extern string ReplaceRegex(RegularExpression rx, StringReplaceCallback with);
    [ScriptAlias("ss.format")] public static extern string Format(string format, params object[] args);
    [ScriptAlias("!{0}")] public static extern bool IsNullOrEmpty(string s);
  }

  public sealed class RegularExpression
  {
    public int LastIndex;
    public extern bool Test(string s);
    public extern string[] Exec(string s);
  }

  public sealed class Date
  {
    public extern Date();
    public extern Date(string s);
    public extern int GetTime();
  }

  public class Dictionary
  {
    [ScriptAlias("{}")] public extern Dictionary();
    [ScriptAlias("ss.dict")] public extern Dictionary(params object[] nameValuePairs);
    public extern object this[string key] { get; set; }
  }

  public static class Script
  {
    public static extern object Literal(string script, params object[] args);
  }
}

namespace System.Collections
{
  public interface IEnumerable { IEnumerator GetEnumerator(); }
  public interface IEnumerator { object Current { get; } bool MoveNext(); }
}

namespace System.Collections.Generic
{
  public sealed class KeyValuePair<TKey, TValue>
  {
    public TKey Key;
    public TValue Value;
  }

  public sealed class Dictionary<TKey, TValue> : Dictionary
  {
    [ScriptAlias("{}")] public extern Dictionary();
    public extern TValue this[TKey key] { get; set; }
    [ScriptAlias("delete {this}[{0}]")] public extern void Remove(TKey key);
    public extern Enumerator GetEnumerator();

    public sealed class Enumerator
    {
      public extern KeyValuePair<TKey, TValue> Current { get; }
      public extern bool MoveNext();
    }
  }

  public sealed class List<T>
  {
    [ScriptAlias("[{*}]")] public extern List(params T[] items);
    public extern T this[int index] { get; set; }
    [ScriptName("length")] public extern int Count { get; }
    [ScriptName("push")] public extern void Add(T item);
  }
}

namespace System.Runtime.CompilerServices
{
  public sealed class ExtensionAttribute : Attribute { }
  public sealed class IgnoreNamespaceAttribute : Attribute { }
  public sealed class ImportedAttribute : Attribute { }
  public sealed class PreserveCaseAttribute : Attribute { }
  public sealed class PreserveNameAttribute : Attribute { }
  public sealed class AlternateSignatureAttribute : Attribute { }
  /// <summary>
  /// The constructor drops its argument, unlike Script#'s attribute, which keeps the name in a Name
  /// property. The compiler still reads the name from the attribute's arguments in metadata, so
  /// renaming works.
  /// </summary>
  public sealed class ScriptNameAttribute : Attribute { public ScriptNameAttribute(string name) { } }
  /// <summary>
  /// As with ScriptNameAttribute, the alias argument is ignored here rather than kept in a
  /// property, but it still stays in the attribute's metadata.
  /// </summary>
  public sealed class ScriptAliasAttribute : Attribute { public ScriptAliasAttribute(string alias) { } }
}

namespace System.Reflection
{
  /// <summary>
  /// The name is dropped here, unlike .NET, where the attribute exposes it as MemberName.
  /// </summary>
  public sealed class DefaultMemberAttribute : Attribute { public DefaultMemberAttribute(string name) { } }
}

namespace System.Serialization
{
  [ScriptName("JSON")]
  public static class Json
  {
    public static extern object Parse(string json);
  }
}

namespace System.Diagnostics { }
namespace System.Linq { }
