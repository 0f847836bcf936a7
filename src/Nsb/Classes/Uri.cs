/*
 * Builds and takes apart url strings as plain text. It splits off the query and the last path
 * segment, joins parts with slashes, and reads or adds query pairs. It also makes urls that lie
 * under the page's folder or the image folder. Versionize and BumpVersion share _version, which is
 * used to make urls that differ from one version to the next.
 */
using System;
using System.Html;
using ThemeChain;

namespace Nsb.Classes
{
  public static class Uri
  {
    /// <summary>
    /// Starts as the milliseconds time at load, so urls made by Versionize differ from one page
    /// load to the next; BumpVersion changes it within a load.
    /// </summary>
    private static int _version = new Date().GetTime();

    /// <summary>
    /// The url without its query.
    /// </summary>
    public static string Path(string url)
    {
      int i = url.IndexOf("?");
      // Path("a/b?x=1") gives "a/b"; a url with no "?" comes back whole.
      return i < 0 ? url : url.Substr(0, i);
    }

    public static string Query(string url)
    {
      int i = url.IndexOf("?");
      return i < 0 ? "" : url.Substr(i + 1);
    }

    public static string AddPair(this string url, string key, object value)
    {
      // Only the value is encoded: AddPair("p", "k", "a b") gives "p?k=a%20b", and a second pair
      // is added with "&".
      return url + (url.IndexOf("?") < 0 ? "?" : "&") + key + "=" + Script.Literal("encodeURIComponent({0})", value);
    }

    public static string GetValue(string url, string key)
    {
      // Takes the first pair whose key follows "?" or "&" and stops the value at "&" or "#":
      // GetValue("x?page=Home&y=2", "page") gives "Home"; a key that is not there gives null.
      string[] m = (string[])Script.Literal("new RegExp('[?&]' + {0} + '=([^&#]*)').exec({1})", key, url);
      return m == null ? null : (string)Script.Literal("decodeURIComponent({0})", m[1]);
    }

    public static string Join(params string[] parts)
    {
      // Parts are joined as they are, so empty parts are kept: Join("data", "pg", "") gives
      // "data/pg/".
      return (string)Script.Literal("{0}.join('/')", parts);
    }

    /// <summary>
    /// The url up to its last slash.
    /// </summary>
    public static string Front(string url)
    {
      return url.Substr(0, url.LastIndexOf("/"));
    }

    public static string End(string url)
    {
      // With no slash, LastIndexOf gives -1, so the whole url is returned.
      return url.Substr(url.LastIndexOf("/") + 1);
    }

    /// <summary>
    /// The extension with its dot, or "".
    /// </summary>
    public static string Ext(string url)
    {
      string end = End(Path(url));
      int i = end.LastIndexOf(".");
      // Ext("a/b.tar.gz?x=1") gives ".gz".
      return i < 0 ? "" : end.Substr(i);
    }

    public static bool IsHttp(string url)
    {
      return ((RegularExpression)Script.Literal("/^https?:\\/\\//i")).Test(url);
    }

    /// <summary>
    /// The url of path in the folder of the page.
    /// </summary>
    public static string App(string path)
    {
      return Join(Front(Path(Window.Location.Href)), path);
    }

    public static string Img(string path)
    {
      return Join(ThemeBase.MediaImgUri, path);
    }

    public static string Scripts(string path)
    {
      return App(path);
    }

    public static string Versionize(string url)
    {
      return AddPair(url, "_v", _version);
    }

    public static void BumpVersion()
    {
      _version++;
    }
  }
}
