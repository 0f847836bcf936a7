/*
 * Helpers for strings: file-safe names, HTML escaping, cache-busting urls, indented JSON and ids
 * built from the time and a random part.
 */
using System;

namespace Nsb.Classes
{
  public static class Strings
  {
    public static string SafeFileName(string name)
    {
      // Each run of characters other than letters, digits, underscore, dot or hyphen becomes one
      // underscore, so "my file (1).txt" gives "my_file_1_.txt".
      return name.ReplaceRegex((RegularExpression)Script.Literal("/[^\\w.-]+/g"), "_");
    }

    public static string Htmlize(this string s)
    {
      // The & goes first, so the entities added after it are not escaped again.
      return (string)Script.Literal("{0}.replace(/&/g, '&amp;').replace(/</g, '&lt;').replace(/>/g, '&gt;').replace(/\"/g, '&quot;')", s);
    }

    /// <summary>
    /// The url with a query that no other url has, so that no cache answers it.
    /// </summary>
    public static string Uniqueify(this string url)
    {
      return url.AddPair("_u", Formulas.NewId);
    }
  }

  public static class Rx
  {
    public static string PrettyJson(object o)
    {
      return (string)Script.Literal("JSON.stringify({0}, null, 2)", o);
    }
  }

  public static class Formulas
  {
    public static string NewId
    {
      // Base-36 milliseconds since 1970, then up to six random base-36 characters.
      get { return (string)Script.Literal("Date.now().toString(36) + Math.random().toString(36).substr(2, 6)"); }
    }
  }
}
