/*
 * Shows a modal, draggable panel for editing the site's page list. The list is loaded as JSON from
 * a blob, and every change is written back to the same blob. Ev is the only entry point: it
 * creates the single instance, loads the list, and only after a successful load calls Build and
 * adds the done and + controls. Each edit changes _pages, empties _pageList, calls Build to redraw
 * it, and then saves. The panel's screen position is kept in local storage relative to the scroll
 * offset. CloseEv ends the session, but does nothing while a prompt is open.
 */
using Awaiter;
using jQueryApi;
using Minions.Classes;
using Nsb;
using Nsb.Classes;
using Pages.Classes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Html;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Serialization;
using ThemeChain;

namespace MinionsEdit.Classes
{
  /// <summary>
  /// Panel options stored in local storage; a pos.Top of 0 is read by the constructor as never
  /// placed.
  /// </summary>
  public sealed class PageMgrOpts
  {
    public Pos pos = (Pos)(object)new Dictionary("top", 0, "left", 0);
  } // PageMgrOpts

  [IgnoreNamespace]
  public class Pages : Actor
  {
    private const string OuterId = "PageManager";
    private const string OptsKey = "PageMgrOpts";

    private const string MasterCss = "Scripts/Css/master.css";
    private const string MinionCss = "Scripts/Css/Minions.css";

    /// <summary>
    /// The open manager, if any; Ev does nothing while it is set, and CloseEv clears it.
    /// </summary>
    private static Pages _instance;

    private readonly jQueryObject _dragger;
    private readonly PageMgrOpts _opts;
    private readonly jQueryObject _outer;
    private readonly jQueryObject _pageList;
    /// <summary>
    /// Set between the document's Asking and AskingDone events, so Escape and cancel cannot close
    /// the panel while a prompt is showing.
    /// </summary>
    private bool _asking;
    private PagesD _pages;
    private jQueryObject _lastDrag;
    /// <summary>
    /// Name of the row being dragged and name of the row under the pointer; DropPageEv clears both
    /// after each drop.
    /// </summary>
    private string _dragging, _dragover;
    private bool _dragOn;

    /// <summary>
    /// Loads both stylesheets once the document is ready, through Uniqueify.
    /// </summary>
    static Pages()
    {
      jQuery.OnDocumentReady(delegate()
      {
        new Await().
          LoadCss(MasterCss.Uniqueify()).
          LoadCss(MinionCss.Uniqueify()).
          Commit();
      });
    }

    private Pages()
    {
      _instance = this;

      // Falls back to default options when nothing is stored under OptsKey.
      _opts = (PageMgrOpts)Storage.GetLocal(OptsKey) ?? new PageMgrOpts();

      // Clicking the dimmed glass behind the panel closes it.
      Cluster.Glass(CancelEv).CSS("background", "rgba(0,0,0,.55)");
      _outer = jQuery.FromHtml("<div id='PageManager' class='AboveHider'/>").
        AppendTo(Document.Body);

      _dragger = jQuery.FromHtml("<div class='Dragger'/>").AppendTo(_outer);
      _outer.Plugin<Jewl>().Draggable(new Dictionary(
        "stop", (Action)ReadSavePos,
        "handle", _dragger));

      _pageList = jQuery.FromHtml("<div class='pageList'/>").AppendTo(_outer);

      var menu = jQuery.FromHtml("<div class='Menu'/>").AppendTo(_outer);
      CreateMenu(menu);
      jQuery.FromHtml("<button class='cancel'/>").
        Attribute("title", "cancel page changes").
        Html("cancel").
        AppendTo(_outer).
        Click(CancelEv);

      jQuery.Document.Bind("keydown.Pages", delegate(jQueryEvent e)
      {
        Keys.EscKey(e, CloseEv);
      });
      // With no saved position, the panel is centred 200px above the window centre and that spot
      // is saved. Otherwise the saved viewport-relative position gets the scroll offset added
      // back, e.g. a saved top of 120 with the body scrolled 300 gives a top of 420.
      if (_opts.pos.Top == 0)
      {
        _outer.Plugin<Jewl>().Position(new Dictionary(
          "my", "top center",
          "at", "center center-200",
          "of", Window.Self,
          "collision", "fit fit"));
        ReadSavePos();
      }
      else _outer.CSS(new Dictionary(
        "top", _opts.pos.Top + Document.Body.ScrollTop,
        "left", _opts.pos.Left + Document.Body.ScrollLeft));

      Keys.FilterAll(_outer);

      jQuery.Document.Bind("Asking.Pages", delegate(jQueryEvent e)
      {
        _asking = true;
      });
      jQuery.Document.Bind("AskingDone.Pages", delegate(jQueryEvent e)
      {
        _asking = false;
      });

      // Focuses the page list asynchronously, after the constructor returns.
      DomElement.FocusElementAw(Await.AsyncAw, _pageList);
    } // Pages

    private void CreateMenu(jQueryObject menu)
    {
      jQuery.FromHtml("<div class='Choice'/>").AppendTo(menu).
        Html("&#9679; Add images").
        Click(delegate(jQueryEvent e) { Evo.Trigger("UploadImgEv"); });

      // The image-collect choice exists only in GodMode.
      if (ThemeBase.GodMode)
      {
        jQuery.FromHtml("<hr/>").AppendTo(menu);
        jQuery.FromHtml("<div class='Choice'/>").AppendTo(menu).
          Html("&#9679; Collect images").
          Click(CollectImagesEv);
      }
    } // CreateMenu

    private void Build()
    {
      var tbl = jQuery.FromHtml("<table/>").AppendTo(_pageList);
      var tbody = jQuery.FromHtml("<tbody/>").AppendTo(tbl);
      jQuery.FromHtml("<tr/>").AppendTo(tbody).
        Append(jQuery.FromHtml("<th class='page'/>").Html("page")).
        Append(jQuery.FromHtml("<th class='dragger'/>").Html("order")).
        Append(jQuery.FromHtml("<th class='visible'/>").Html("public")).
        Append(jQuery.FromHtml("<th class='del'/>").Html("del"));

      // Rows appear in the dictionary's iteration order, which DropPageEv changes by rebuilding
      // the dictionary.
      foreach (KeyValuePair<string, PageD> kvp in _pages.pages)
      {
        jQueryObject row = jQuery.FromHtml("<tr/>").AppendTo(tbody);
        string face = kvp.Value.Face ?? kvp.Value.Name;
        string nm = kvp.Value.Name ?? "page";
        // The default and admin pages are locked: they get no drag handle, no checkbox and no
        // delete. Instead a fixed glyph shows checked for the default page and unchecked for the
        // admin page.
        bool locked = nm == ThemePages.DefaultPageName || nm == ThemePages.AdminPageName;

        // The link is first appended to _pageList and then appended into the page cell below,
        // which moves it there.
        jQueryObject a = jQuery.FromHtml("<a/>").
          Attribute("href", Uri.Path(Window.Location.Href).AddPair("page", nm)).
          Html(face.Htmlize()).
          AppendTo(_pageList);
        if (ThemePages.CurrentPageName == nm)
          row.AddClass("CurrentPage");

        jQuery.FromHtml("<td class='page'/>").AppendTo(row).Append(a);

        jQueryObject dragger = jQuery.FromHtml("<td class='dragger Center'/>").
          AppendTo(row);
        // The handle's click handler is AdminClosure, so Shift-clicking the handle toggles the
        // page's Admin flag.
        if (!locked)
          dragger.
            Append(jQuery.FromHtml("<div style='cursor:pointer;font-size:100%' title='drag to reorder'>≣</div>")).
            Click(AdminClosure(kvp.Value));
        else dragger.Append("&nbsp;");

        jQueryObject checker = jQuery.FromHtml("<input type='checkbox'/>");
        // The checkbox starts from Visible; HiderClosure writes the new state back.
        checker.Attribute(new Dictionary("checked", kvp.Value.Visible)).
          Click(HiderClosure(kvp.Value, checker));

        jQueryObject showCell = jQuery.FromHtml("<td class='showpg'/>").
          AppendTo(row);
        if (!locked) showCell.Append(checker);
        else if (nm == ThemePages.DefaultPageName)
          showCell.Append(string.Format("<span style='font-size:120%'>{0}</span>", "☑"));
        else showCell.Append(string.Format("<span style='font-size:120%'>{0}</span>", "☐"));

        jQueryObject del = jQuery.FromHtml("<td class='del Center'/>").AppendTo(row);
        if (!locked)
        {
          del.Append(jQuery.FromHtml(
              "<div class='del' style='color:rgba(128,0,0,.65);cursor:pointer;' title='delete this page'/>").
            Html("✖").
            MouseEnter(Helpers.ClosureEv(delegate(jQueryEvent e, jQueryObject tdd) { tdd.CSS("background-color", "rgba(255,0,0,.25)"); }, del)).
            MouseLeave(Helpers.ClosureEv(delegate(jQueryEvent e, jQueryObject tdd) { tdd.CSS("background-color", ""); }, del)).
            Click(DelClosure(kvp.Value)));
          // Only unlocked rows become drag sources, and only they get the mouseenter handler that
          // marks a drop target.
          AddDraggable(row, dragger, kvp.Value.Name, face);
        }
        else del.Html("&nbsp;");
      }
    } // Build

    private void AddDraggable(jQueryObject row, jQueryObject dragger, string name, string face)
    {
      // Resets the drag state each time a row is made draggable.
      _dragover = _dragging = null;
      _lastDrag = null;
      row.Plugin<Jewl>().Draggable(new Dictionary(
        "handle", dragger,
        "helper", (DragHelperDelegate)delegate() { return jQuery.FromHtml("<div class='draghelper'/>").Html(face.Htmlize()); },
        "start", (Action)delegate { _dragging = name; },
        "stop", (jQueryEventHandler)DropPageEv));
      // While a drag is running, entering a row highlights it and records its dropkey as the
      // target; leaving clears the target.
      row.Bind("mouseenter", delegate(jQueryEvent e)
      {
        if (_dragging != null)
        {
          _lastDrag = jQuery.FromElement(e.Target).Closest("tr");
          _lastDrag.AddClass("DragOver");
          _dragover = (string)_lastDrag.GetDataValue("dropkey");
        }
      }).Bind("mouseleave", delegate(jQueryEvent e)
      {
        jQuery.FromElement(e.Target).Closest("tr").RemoveClass("DragOver");
        _dragover = null;
      }).Data("dropkey", name);
    } // AddDraggable

    /// <summary>
    /// Ignores drops with no target, onto the default page, or onto the dragged row itself. Any
    /// other drop rebuilds the dictionary with the dragged page just before the target. For
    /// example, dragging D onto B in A,B,C,D gives A,D,B,C. The lookup relies on each key equalling
    /// its page's Name, as NewPageEv sets them.
    /// </summary>
    private void DropPageEv(jQueryEvent e)
    {
      if (_dragover == null || _dragover == ThemePages.DefaultPageName || _dragover == _dragging)
      {
        if (_lastDrag != null) _lastDrag.RemoveClass("DragOver");
        _dragover = _dragging = null;
        return;
      } // if <same>

      Inform.Debug("Dropping {0} on {1}", _dragging, _dragover);
      var newPages = new Dictionary<string, PageD>();
      foreach (KeyValuePair<string, PageD> pg in _pages.pages)
      {
        if (pg.Value.Name == _dragging) continue;
        if (pg.Value.Name == _dragover)
        {
          newPages[_dragging] = _pages.pages[_dragging];
        }
        newPages[pg.Key] = pg.Value;
      } // foreach
      _dragover = _dragging = null;
      _pages.pages = newPages;
      // Also replaces the list that ThemePages holds, so it sees the new order.
      ThemePages.Pages.pages = newPages;
      _pageList.Empty();
      Build();
      SaveAw(Await.AsyncAw);
    } // DropPageEv


    /// <summary>
    /// Stores the panel offset minus the scroll offset, e.g. a top of 420 with a scroll of 300 is
    /// saved as 120. Runs on drag stop and after the first centring.
    /// </summary>
    private void ReadSavePos()
    {
      _opts.pos = (Pos)(object)_outer.GetOffset();
      Pos pos = _opts.pos;
      pos.Top = pos.Top - Document.Body.ScrollTop;
      pos.Left = pos.Left - Document.Body.ScrollLeft;
      Storage.SetLocal(OptsKey, _opts);
    } // ReadSavePos

    /// <summary>
    /// The 1ms timeout lets the click finish toggling the checkbox before its checked state is read
    /// into Visible and saved.
    /// </summary>
    private jQueryEventHandler HiderClosure(PageD pg, jQueryObject el)
    {
      return delegate
      {
        Window.SetTimeout(delegate
        {
          pg.Visible = el.Is(":checked");
          SaveAw(Await.AsyncAw);
        }, 1);
      };
    } // HiderClosure

    /// <summary>
    /// Only a Shift-click toggles Admin and saves; a plain click on the handle changes nothing.
    /// </summary>
    private jQueryEventHandler AdminClosure(PageD pg)
    {
      return delegate(jQueryEvent e)
      {
        Window.SetTimeout(delegate()
        {
          if (e.ShiftKey)
          {
            pg.Admin = !pg.Admin;
            SaveAw(Await.AsyncAw);
          } // if
        }, 1);
      };
    } // AdminClosure

    /// <summary>
    /// An Alt-click skips the OK/Cancel question; otherwise the chain goes on only with a true
    /// answer. Then the entry is removed by Name, the table is redrawn, the list is saved, and the
    /// page's folder under pg/gigs is emptied.
    /// </summary>
    private jQueryEventHandler DelClosure(PageD pg)
    {
      return delegate(jQueryEvent e)
      {
        var awx = new Await();
        if (!e.AltKey)
          awx.
            AddAw(new Ask().OkCancelAw, "Remove for sure?").
            AddAw(DomElement.RequireResultAw, true);
        awx.
          AddDx(delegate(Await aw)
          {
            _pages.pages.Remove(pg.Name);
            _pageList.Empty();
            Build();
            Inform.Event("Pages.DelClosure", pg.Name);
          }).
          AddAw(SaveAw).
          AddAw(FileBlobBase.EmptyFolderAw, Uri.Join("pg/gigs", pg.Name ?? "aXSAFEXa"), true).
          Commit();
      };
    } // DelClosure

    /// <summary>
    /// Cancels the event and opens at most one manager. Curate events stay suppressed until
    /// CloseEv. A failed blob load aborts the chain under Blob Load Error, so Build never runs.
    /// </summary>
    [PreserveCase, PreserveName]
    public static void Ev(jQueryEvent e)
    {
      e.CancelEvent();
      if (_instance != null) return;
      ThemePages.SupressCurateEvents = true;
      Pages pgs = new Pages();
      new Await().
        AddAw(FileBlobBase.RetrieveBlobStringAw, ThemePages.PagesPartition, ThemePages.PagesRowKey).
        HandleDl("Blob Load Error", Await.AbortAw).
        AddDl(delegate(Await aw)
        {
          pgs._pages = (PagesD)Json.Parse((string)aw.Result);
          pgs.Build();
          // Sets the shared ThemePages list only if none is loaded yet.
          if (ThemePages.Pages == null) ThemePages.Pages = pgs._pages;

          // Done and + and their keys are added only after the load succeeds, so a failed load
          // cannot save or add pages over the stored list.
          jQuery.FromHtml("<button class='done DeefBtn'/>").
            Attribute("title", "apply changes").
            Html("done").
            AppendTo(pgs._outer).
            Click(pgs.SaveAndCloseEv);

          jQuery.FromHtml("<button class='add'/>").
            Attribute("title", "add new page").
            Html("+").
            AppendTo(pgs._outer).
            Click(pgs.NewPageEv);

          // Both keys are bound under the .Pages namespace, which CloseEv releases.
          Keys.DocKeyDown(".Pages", 78, true, pgs.NewPageEv);
          Keys.DocKeyDown(".Pages", 13, true, pgs.SaveAndCloseEv);
        }).
        Commit();
    } // Ev

    /// <summary>
    /// Bumps the version, serializes the whole _pages, and stores it with backup at the same
    /// partition and row keys Ev loads from. The store is committed into awp, so the caller's chain
    /// goes on once the save is done.
    /// </summary>
    private void SaveAw(Await awp)
    {
      Uri.BumpVersion();
      string content = Rx.PrettyJson(_pages);
      new Await().
        AddAw(FileBlobBase.StoreBlobStringAw, new Dictionary(
          "partitionKey", ThemePages.PagesPartition,
          "rowKey", ThemePages.PagesRowKey,
          "content", content,
          "backup", true)).
        Commit(awp);
    } // SaveAw

    /// <summary>
    /// Closes the panel and reloads the page only after the save step.
    /// </summary>
    private void SaveAndCloseEv(jQueryEvent e)
    {
      new Await().
        AddAw(SaveAw).
        AddDx(delegate(Await aw)
        {
          CloseEv(e);
          ThemePages.ReloadPage();
        }).
        Commit();
    } // SaveAndCloseEv

    /// <summary>
    /// Asks for a title and requires a result that is not failed or empty. The trimmed text becomes
    /// Face, and its SafeFileName form becomes both key and Name. The new page starts hidden, and
    /// an existing entry with the same safe name is replaced.
    /// </summary>
    private void NewPageEv(jQueryEvent e)
    {
      e.CancelEvent();
      new Await().AddAw(new Ask().TextAw,
            new Dictionary("Msg", "Title for new page<br><font size='-1'>shown in links and tabs</font>")).
        AddAw(DomElement.RequireResultAw, DomElement.NotFailOrEmpty).
        AddDx(delegate(Await aw)
        {
          string newName = ((string)aw.Result).Trim();
          var safeName = Strings.SafeFileName(newName);
          _pages.pages[safeName] = new PageD
          {
            Name = safeName,
            Face = newName,
            Visible = false
          };
          _pageList.Empty();
          Build();
          SaveAw(Await.AsyncAw);
          Inform.Event("Pages.NewPageEv", safeName);
        }).
        Commit();
    } // NewPageEv

    /// <summary>
    /// Only closes the panel.
    /// </summary>
    private void CancelEv(jQueryEvent e)
    {
      CloseEv(e);
    } // CancelEv

    /// <summary>
    /// Does nothing while a prompt is open. Otherwise it frees the single-instance slot, restores
    /// curate events, releases the .Pages keys, removes the panel and lifts the glass.
    /// </summary>
    private void CloseEv(jQueryEvent e)
    {
      if (_asking) return;
      _instance = null;
      ThemePages.SupressCurateEvents = false;
      Keys.DocKeyReleaseAll(".Pages");
      _outer.Remove();
      e.CancelEvent();
      Cluster.GlassOff(true);
    } // CloseEv

    /// <summary>
    /// Thumbnails are cleared first, then one update step is queued per qualifying image. Finally
    /// the PhotoUpload script is loaded, and its directory update runs for pg/images.
    /// </summary>
    public void CollectImagesEv(jQueryEvent e)
    {
      // Images without a source or already under the media image path are skipped. Only other
      // images have their data updated after the thumbnails are cleared.
      jQueryObject images = jQuery.Select("img");
      var awx = new Await();
      awx.AddAw(ImageManager.ClearThumbsAw);
      images.Each(delegate(int i, Element domEl)
      {
        jQueryObject el = jQuery.FromElement(domEl);
        string src = el.GetAttribute("src");
        if (src == null || src.IndexOf(ThemeBase.MediaImgUri + "/") == 0)  return true;
        awx.AddAw(ImageManager.UpdateImageDataAw, src);
        return true;
      });

      awx.LoadAndDo(
        Uri.Scripts("Scripts/PhotoUpload.js"),
        "PhotoUploadViewer.UpdateDirImagesEv",
        new Dictionary("Path", "pg/images"),
        e);
      awx.Commit();
    } // CollectImagesEv
  } // Pages
} // MinionsEdit.Classes
