using System;
using jQueryApi;

namespace Nsb.Classes
{
  public static class Helpers
  {
    public static void NoOp()
    {
    }

    /// <summary>
    /// An event handler that calls fn with the event and arg.
    /// </summary>
    public static jQueryEventHandler ClosureEv<T>(Action<jQueryEvent, T> fn, T arg)
    {
      return delegate(jQueryEvent e) { fn(e, arg); };
    }

    /// <summary>
    /// Copies the statics of the class named parent onto the class named child.
    /// </summary>
    public static bool StaticInheritClass(string child, string parent)
    {
      Script.Literal("Object.assign(window[{0}], window[{1}])", child, parent);
      return true;
    }
  }

  public static class Evo
  {
    public static void Trigger(string name)
    {
      jQuery.Document.Trigger(name);
    }
  }

  public static class Inform
  {
    public static void Debug(string msg, params object[] args)
    {
      Script.Literal("console.debug({0})", string.Format(msg, args));
    }

    public static void Error(string msg, params object[] args)
    {
      Script.Literal("console.error({0})", string.Format(msg, args));
    }

    public static void Event(string name, params object[] args)
    {
      Script.Literal("console.info({0}, ...{1})", name, args);
    }
  }
}
