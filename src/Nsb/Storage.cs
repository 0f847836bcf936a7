using System;
using System.Serialization;

namespace Nsb
{
  /// <summary>
  /// Values kept as JSON in the browser's local storage; a missing key gives null.
  /// </summary>
  public static class Storage
  {
    public static object GetLocal(string key)
    {
      return Json.Parse((string)Script.Literal("localStorage.getItem({0})", key));
    }

    public static void SetLocal(string key, object value)
    {
      Script.Literal("localStorage.setItem({0}, JSON.stringify({1}))", key, value);
    }
  }
}
