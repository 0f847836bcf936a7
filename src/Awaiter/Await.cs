using System;
using System.Collections.Generic;
using System.Html;
using System.Runtime.CompilerServices;
using jQueryApi;
using Nsb.Classes;

namespace Awaiter
{
  /// <summary>
  /// A chain of steps run one after another on one Await object. A step goes on with Done(), or
  /// raises an error with Throw(), which the next HandleDl for that error takes up.
  /// </summary>
  public class Await
  {
    /// <summary>
    /// A parent that nobody waits for.
    /// </summary>
    public static readonly Await AsyncAw = new Await();

    public object Result;
    private readonly List<Action<Await>> _steps = new List<Action<Await>>();
    // The error each step handles; null for a plain step.
    private readonly List<string> _handles = new List<string>();
    private int _next;
    private Await _parent;

    [AlternateSignature]
    public extern Await AddAw(Action<Await> fn);

    [AlternateSignature]
    public extern Await AddAw<T>(Action<Await, T> fn, T a);

    [AlternateSignature]
    public extern Await AddAw<T1, T2>(Action<Await, T1, T2> fn, T1 a, T2 b);

    [AlternateSignature]
    public extern Await AddAw<T1, T2, T3>(Action<Await, T1, T2, T3> fn, T1 a, T2 b, T3 c);

    /// <summary>
    /// Calls fn(this, args...), which calls Done() to go on.
    /// </summary>
    public Await AddAw(Delegate fn, params object[] args)
    {
      return AddDl(delegate(Await aw) { Script.Literal("{0}(...[{1}].concat({2}))", fn, aw, args); });
    }

    public Await AddDl(Action<Await> fn)
    {
      return HandleDl(null, fn);
    }

    public Await AddDx(Action<Await> fn)
    {
      return AddDl(delegate(Await aw)
      {
        fn(aw);
        aw.Done();
      });
    }

    public Await AddFn(Action fn)
    {
      return AddDl(delegate(Await aw)
      {
        fn();
        aw.Done();
      });
    }

    public Await HandleDl(string error, Action<Await> fn)
    {
      _steps.Add(fn);
      _handles.Add(error);
      return this;
    }

    public Await WaitDx(Func<bool> cond)
    {
      return AddAw(WaitAw, cond);
    }

    private static void WaitAw(Await aw, Func<bool> cond)
    {
      if (cond()) aw.Done();
      else Window.SetTimeout(delegate { WaitAw(aw, cond); }, 20);
    }

    public Await LoadCss(string url)
    {
      return AddDx(delegate
      {
        jQuery.FromHtml("<link rel='stylesheet'/>").Attribute("href", url).AppendTo("head");
      });
    }

    public Await LoadScript(string url)
    {
      return AddDl(delegate(Await aw)
      {
        jQuery.Ajax((jQueryAjaxOptions)(object)new Dictionary(
          "url", url,
          "dataType", "script",
          "cache", true,
          "success", (Action)aw.Done,
          "error", (Action)delegate { aw.Throw("Script Load Error"); }));
      });
    }

    /// <summary>
    /// Loads the script at url unless fn ("Class.Method") is there already, then calls fn(e, arg).
    /// </summary>
    public Await LoadAndDo(string url, string fn, object arg, jQueryEvent e)
    {
      if (url != null && Find(fn) == null) LoadScript(url);
      return AddDx(delegate { ((Action<jQueryEvent, object>)Find(fn))(e, arg); });
    }

    private static object Find(string path)
    {
      return Script.Literal("{0}.split('.').reduce((o, k) => o && o[k], window)", path);
    }

    [AlternateSignature]
    public extern void Commit();

    /// <summary>
    /// Starts the chain; at its end awp.Done() is called, and awp.Result is left as it is.
    /// </summary>
    public void Commit(Await awp)
    {
      _parent = awp;
      Done();
    }

    public void Done()
    {
      Go(null);
    }

    public void Throw(string error)
    {
      Go(error);
    }

    // Runs the next step that handles error, or with no error the next plain step.
    private void Go(string error)
    {
      while (_next < _steps.Count && _handles[_next] != error) _next++;
      if (_next < _steps.Count) _steps[_next++](this);
      else if (error != null) Inform.Error("{0}", error);
      else if (_parent != null) _parent.Done();
    }

    /// <summary>
    /// A handler that stops the chain: no further step runs.
    /// </summary>
    public static void AbortAw(Await aw)
    {
    }

    /// <summary>
    /// A handler that ends the chain as done.
    /// </summary>
    public static void FinishAw(Await aw)
    {
      aw._next = aw._steps.Count;
      aw.Done();
    }
  }
}
