// Script# stand-in: declarations of the System.Html members that src/ calls. Declared only.
using System.Runtime.CompilerServices;

namespace System.Html
{
  public class Element
  {
    public int ScrollTop;
    public int ScrollLeft;
  }

  public sealed class Location
  {
    public string Href;
    public extern void Reload(bool forceGet);
  }

  [ScriptName("window")]
  public static class Window
  {
    public static extern Location Location { get; }
    public static extern object Self { get; }
    public static extern int SetTimeout(Action callback, int milliseconds);
  }

  [ScriptName("document")]
  public static class Document
  {
    public static extern Element Body { get; }
  }
}
