using System;
using System.Html;
using System.Runtime.CompilerServices;
using Awaiter;
using jQueryApi;

namespace Nsb.Classes
{
  public static class DomElement
  {
    /// <summary>
    /// Required by RequireResultAw: a result that is not false, null or empty.
    /// </summary>
    public const string NotFailOrEmpty = "NotFailOrEmpty";

    public static void CancelEvent(this jQueryEvent e)
    {
      if (e == null) return;
      e.PreventDefault();
      e.StopPropagation();
    }

    public static void FocusElementAw(Await awp, jQueryObject el)
    {
      el.Attribute("tabindex", -1).Focus();
      awp.Done();
    }

    /// <summary>
    /// Goes on only when the result is the one required; otherwise the chain stops.
    /// </summary>
    [AlternateSignature]
    public static extern void RequireResultAw(Await awp, bool required);

    public static void RequireResultAw(Await awp, object required)
    {
      object r = awp.Result;
      if (required == NotFailOrEmpty ? (bool)Script.Literal("{0} != null && {0} !== false && {0} !== ''", r) : r == required)
        awp.Done();
    }
  }

  public static class Keys
  {
    public static void EscKey(jQueryEvent e, jQueryEventHandler fn)
    {
      if (e.Which == 27) fn(e);
    }

    /// <summary>
    /// Calls fn on the key under the namespace ns. A filtered key counts only when it is pressed
    /// with nothing focused or inside an element given to FilterAll.
    /// </summary>
    public static void DocKeyDown(string ns, int key, bool filtered, jQueryEventHandler fn)
    {
      jQuery.Document.Bind("keydown" + ns, delegate(jQueryEvent e)
      {
        if (e.Which == key && (!filtered || e.Target == Document.Body || jQuery.FromElement(e.Target).Closest(".KeyFilter").Length > 0))
          fn(e);
      });
    }

    public static void FilterAll(jQueryObject el)
    {
      el.AddClass("KeyFilter");
    }

    public static void DocKeyReleaseAll(string ns)
    {
      jQuery.Document.Unbind(ns);
    }
  }

  public static class Cluster
  {
    /// <summary>
    /// A layer over the page, below anything AboveHider; a click on it calls fn.
    /// </summary>
    public static jQueryObject Glass(jQueryEventHandler fn)
    {
      return jQuery.FromHtml("<div class='Glass'/>").AppendTo(Document.Body).Click(fn);
    }

    public static void GlassOff(bool all)
    {
      jQuery.Select(all ? ".Glass" : ".Glass:last").Remove();
    }

    public static void Spinner(bool on)
    {
      jQuery.Select(".Spinner").Remove();
      if (on) jQuery.FromHtml("<div class='Spinner AboveHider'/>").AppendTo(Document.Body);
    }
  }
}
