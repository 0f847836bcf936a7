// Script# stand-in: declarations of the jQueryApi members that src/ calls. Declared only.
using System;
using System.Html;
using System.Runtime.CompilerServices;

namespace jQueryApi
{
  public delegate void jQueryEventHandler(jQueryEvent e);

  public class jQueryEvent
  {
    public Element Target;
    public int Which;
    public bool ShiftKey;
    public bool AltKey;
    public extern void PreventDefault();
    public extern void StopPropagation();
  }

  public sealed class jQueryXmlHttpRequest
  {
    public extern string GetResponseHeader(string name);
  }

  public sealed class jQueryAjaxOptions
  {
    [ScriptAlias("{}")] public extern jQueryAjaxOptions();
    public string Url;
    public string DataType;
    public string Type;
    public object Data;
    public Action<object, string, jQueryXmlHttpRequest> Success;
    public Action<jQueryXmlHttpRequest, string, Exception> Error;
  }

  [ScriptName("$")]
  public static class jQuery
  {
    [ScriptAlias("$(document)")] public static extern jQueryObject Document { get; }
    [ScriptAlias("$")] public static extern jQueryObject FromHtml(string html);
    [ScriptAlias("$")] public static extern jQueryObject FromElement(Element element);
    [ScriptAlias("$")] public static extern jQueryObject Select(string selector);
    [ScriptAlias("$")] public static extern void OnDocumentReady(Action callback);
    public static extern void Ajax(jQueryAjaxOptions options);
  }

  public class jQueryObject
  {
    public extern int Length { get; }
    public extern jQueryObject AddClass(string name);
    public extern jQueryObject RemoveClass(string name);
    public extern jQueryObject Append(string html);
    public extern jQueryObject Append(jQueryObject content);
    public extern jQueryObject AppendTo(Element element);
    public extern jQueryObject AppendTo(jQueryObject target);
    public extern jQueryObject AppendTo(string selector);
    [ScriptName("attr")] public extern jQueryObject Attribute(string name, object value);
    [ScriptName("attr")] public extern jQueryObject Attribute(Dictionary values);
    [ScriptName("attr")] public extern string GetAttribute(string name);
    public extern jQueryObject Bind(string events, jQueryEventHandler handler);
    public extern jQueryObject Unbind(string events);
    public extern jQueryObject Change(jQueryEventHandler handler);
    public extern jQueryObject Click();
    public extern jQueryObject Click(jQueryEventHandler handler);
    public extern jQueryObject Closest(string selector);
    public extern jQueryObject CSS(string name, object value);
    public extern jQueryObject CSS(Dictionary values);
    public extern jQueryObject Data(string key, object value);
    [ScriptName("data")] public extern object GetDataValue(string key);
    public extern jQueryObject Each(Func<int, Element, bool> callback);
    public extern jQueryObject Empty();
    public extern jQueryObject Focus();
    [ScriptName("height")] public extern int GetHeight();
    [ScriptName("width")] public extern int GetWidth();
    [ScriptName("offset")] public extern object GetOffset();
    [ScriptName("val")] public extern string GetValue();
    public extern jQueryObject Html(string html);
    public extern bool Is(string selector);
    [ScriptName("mouseenter")] public extern jQueryObject MouseEnter(jQueryEventHandler handler);
    [ScriptName("mouseleave")] public extern jQueryObject MouseLeave(jQueryEventHandler handler);
    [ScriptAlias("{this}")] public extern T Plugin<T>();
    public extern jQueryObject Remove();
    public extern jQueryObject Trigger(string eventType);
    public extern jQueryObject Trigger(string eventType, object[] args);
  }
}
