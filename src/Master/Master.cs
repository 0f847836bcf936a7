using System.Html;
using System.Runtime.CompilerServices;
using System.Serialization;
using Awaiter;
using jQueryApi;
using Nsb.Classes;
using Pages.Classes;
using ThemeChain;

/// <summary>
/// The start: the current page from ?page=, the page list loaded and the page shown.
/// </summary>
[IgnoreNamespace]
public static class Master
{
  static Master()
  {
    ThemePages.CurrentPageName = Uri.GetValue(Window.Location.Href, "page") ?? ThemePages.DefaultPageName;
    new Await()
      .AddAw(FileBlobBase.RetrieveBlobStringAw, ThemePages.PagesPartition, ThemePages.PagesRowKey)
      .HandleDl("Blob Load Error", Await.AbortAw)
      .AddDx(delegate(Await aw)
      {
        ThemePages.Pages = (PagesD)Json.Parse((string)aw.Result);
        PageD page = ThemePages.Pages.pages[ThemePages.CurrentPageName];
        jQuery.Select("#Page").Html((page == null ? ThemePages.CurrentPageName : page.Face ?? page.Name).Htmlize());
      })
      .Commit();
  }

  /// <summary>
  /// Calls the static method "Class.Method", as the method: links of UriParse do.
  /// </summary>
  [PreserveCase]
  public static void DoMethod(string name)
  {
    new Await().LoadAndDo(null, name, null, null).Commit();
  }
}
