/*
 * Holds the static page and theme state of the site: UI text and timing constants, local-storage
 * keys built from ThemeBase's KeyPrefix, and the page table Pages. Navigation helpers leave
 * curating mode, reload, or rebuild the script package through an Awaiter chain. SmartUrl and
 * UnSmartUrl translate between page names and master.html?page= urls, and UriParse calls them
 * while these wrappers call UriParse. Page lookups read Pages.pages, so they need Pages loaded;
 * the lookups that catch exceptions fall back instead of failing.
 */
using DomElement = Nsb.Classes.DomElement;
using Uri = Nsb.Classes.Uri;
using Helpers = Nsb.Classes.Helpers;
using Cluster = Nsb.Classes.Cluster;
using Inform = Nsb.Classes.Inform;

using jQuery = jQueryApi.jQuery;

using Document = System.Html.Document;
using System;
using System.Html;
using System.Runtime.CompilerServices;

using Pages.Classes;                // PagesD, PageD
using jQueryApi;

namespace ThemeChain {
    [IgnoreNamespace]
    public class ThemePages : ThemeBase {
        const int Trans = 250;
        public const int SlideDown = 250;
        public const int SlideUp = 250;
        public const int FadeIn = 250;
        public const int FadeOut = 150;
        public const int ZIndexHider = 999;
        public const string OkBtnFace = "Oh Yea!";
        public const string Says = "<i>says</i>";
        public const string UnGroupClusterMsg = "This group is a cluster and cannot be ungrouped.";
        public const string CancelBtnFace = "Not really";
        public const string AlivenessAddBtnFace = "&hearts; Add to my aliveness stream!";
        public const string AlivenessEditBtnFace = "&hearts; Save aliveness changes <b>&#9786;</b>";
        public const string CommentAddBtnFace = "&clubs; Add this comment";
        public const string LikeBtnTitle = "I like this aliveness thought!";
        public const string CommentBtnTitle = "Click to add a comment";
        public const string EditBtnTitle = "Click to edit this item";
        public const string StreamBtnTitle = "Click to add this to your aliveness stream";
        public const string DeleteBtnTitle = "Delete";
        public const string AddNewItemBtnTitle = "Add a new item";
        /// <summary>
        /// The field initializer runs Helpers.StaticInheritClass with the two class names during
        /// static initialization; the stored bool is not read in this class.
        /// </summary>
        private static readonly bool ThemePagesInitialized = Helpers.StaticInheritClass(typeof(ThemePages).Name, typeof(ThemeBase).Name);
        // Internal variables
        public static PagesD Pages;
        /// <summary>
        /// The Dictionary constructor takes alternating CSS property names and values.
        /// </summary>
        public static readonly Dictionary DefaultPageCss =
            new Dictionary("background", "center bottom no-repeat",
                           "background-image", "none",
                           "background-color", "#000",
                           "min-height", "500px",
                           "color", "#DDD");

        public static bool EscapeOut = false;
        public static bool SupressCurateEvents = false;

        public static string UnknownUserPhoto = Uri.Img("Photos/Person.jpg");
        public static string LogoImage = Uri.Img("Common/LOGO1.JPG");
        public static string SiteTitle = "<span style='color: #3289CE'>Play</span> <span style='color: #000'>Nexus</span><span style='font-family:comic sans ms'>&trade;</span>";
        public static string DefaultPageClass = "VirtualPage";
        public static string PageAttrKey = "PageClass";
        public static string PageNameKey = "PageName";
        public static string ImagesPartitionKey = "pg/images";
        public static string ImagesRowKey = "@images";
        public static string DefaultPageName = "home";
        public static string AdminPageName = "admin";
        public static string CuratorId = "curator";
        public static string CurrentPageClass;
        public static string CurrentPageName;
        public static string BgImgUrl = null;
        public static string PagesDataPath;
        public static string PagesPartition = "pg/gigs";
        public static string PagesRowKey = "Pages";
        public static Action<string, string> GoPage;

        public static string MasterPage = "master.html";
        public static string MasterScripts = "master.php";
        public static string CurrentBuildAction = null;
        public static string CurrentLoadCss = null;
        public static string CurrentLoadLibs = null;
        public static string PublishingKey = "Publishing";
        public static string Email = "";
        public static string UserId = "";
        public static bool PageDone = false;
        /// <summary>
        /// True only when a fresh audio element has a canPlayType member; !! turns that into a
        /// bool.
        /// </summary>
        public static bool SupportsAudio = (bool)Script.Literal("!!document.createElement('audio').canPlayType");

        public static string UnknownUrlEv = "BadUrl";
        /// <summary>
        /// Keyed by user id, each mapped to true.
        /// </summary>
        public static readonly Dictionary TestUsers = new Dictionary("100002776766039",  true,
                                                                     "TestUser1", true,
                                                                     "TestUser2", true,
                                                                     "TestUser3", true);
        /// <summary>
        /// Tests a whole extension including its leading dot; it is case sensitive, so '.png'
        /// matches but '.PNG' does not.
        /// </summary>
        public static readonly RegularExpression SafePageRx = (RegularExpression)Script.Literal("/^\\.(html|htm|txt|gif|jpeg|jpg|png)$/");

        /// <summary>
        /// Runs once when the class is first used. A HEAD request with caching off fetches the
        /// version file's Last-Modified header, parsed to milliseconds. A positive difference from
        /// window.ScriptVersion means the server file is newer than the loaded scripts: a header
        /// 1000 ms later gives delta=1000 and an error. Request failures are ignored.
        /// </summary>
        static ThemePages()
        {
            // Compare the server's script version stamp with the loaded scripts
            jQuery.Ajax((jQueryAjaxOptions)(object)new Dictionary(
                "type", "HEAD",
                "url", Uri.App("@MasterVersion.txt"),
                "cache", false,
                "success", new Action<object, string, jQueryXmlHttpRequest>(delegate(object o, string s, jQueryXmlHttpRequest xr)
                {
                    string modified = xr.GetResponseHeader("Last-Modified");
                    if (!string.IsNullOrEmpty(modified))
                    {
                        int time = new Date(modified).GetTime();
                        int delta = time - (int)Script.Literal("window.ScriptVersion");
                        Inform.Debug("Script modified delta = {0}", delta);
                        if (delta > 0)
                            Inform.Error("Software out of date. delta={0}", delta);
                    }
                }),
                "error", new Action(delegate() { })
                ));
        }

        /// <summary>
        /// These storage keys are rebuilt on every read from KeyPrefix, so they follow any change
        /// to it.
        /// </summary>
        public static string MetaBarKey
        {
            get { return KeyPrefix + "/MetaBar"; }
        }
        public static string CuratingKey
        {
            get { return KeyPrefix + "/Curating"; }
        }
        public static string CuratePasswordKey
        {
            get { return KeyPrefix + "/CuratePassword"; }
        }
        /// <summary>
        /// Reloading is set before navigating. With a query string, the page goes to the same path
        /// without it, which drops the parameters. Otherwise it forces a reload.
        /// </summary>
        public static void ReloadPage()
        {
            Reloading = true;
            if (!string.IsNullOrEmpty(Uri.Query(Window.Location.Href)))
                Window.Location.Href = Uri.Path(Window.Location.Href);
            else
                Window.Location.Reload(true);
        }
        [AlternateSignature]
        public static extern void RebuildPackageEv();
        /// <summary>
        /// Cancels the event and clears the Publishing flag. It then runs RebuildPackageAw and, as
        /// the following step, reloads the page.
        /// </summary>
        public static void RebuildPackageEv(jQueryEvent e)
        {
            DomElement.CancelEvent(e);
            Nsb.Storage.SetLocal(ThemePages.PublishingKey, false);
            new Awaiter.Await()
                .AddAw(RebuildPackageAw)
                .AddDx(i => ReloadPage())
                .Commit();
        }
        /// <summary>
        /// Loads master.php?minimize=y as a script. When a DevPassword is stored, debug=y and the
        /// password are added. BumpVersion is called before Versionize so the loaded url carries
        /// the bumped value. Commit(awp) ties the load to the caller's await. The spinner is left
        /// on; the caller's next step is a reload.
        /// </summary>
        public static void RebuildPackageAw(Awaiter.Await awp)
        {
            string url = Nsb.Classes.Uri.Scripts(MasterScripts + "?minimize=y");

            string pswd = (string)Nsb.Storage.GetLocal("DevPassword");
            if (pswd != null)
            {
                url = Uri.AddPair(url, "debug", "y");
                url = Uri.AddPair(url, "password", pswd);
            }

            Cluster.Spinner(true);
            Nsb.Classes.Uri.BumpVersion();
            new Awaiter.Await()
                .LoadScript(Nsb.Classes.Uri.Versionize(url))
                .Commit(awp);
        }
        /// <summary>
        /// Curating is switched off in storage before leaving, then the browser goes to
        /// pages/&lt;CurrentPageName&gt;.html.
        /// </summary>
        public static void ToPublished(jQueryEvent e)
        {
            DomElement.CancelEvent(e);
            Nsb.Storage.SetLocal(ThemePages.CuratingKey, false);
            Window.Location.Href = ThemePages.PublishedUrl();
        }
        public static void ToPublishedHome(jQueryEvent e)
        {
            DomElement.CancelEvent(e);
            Nsb.Storage.SetLocal(ThemePages.CuratingKey, false);
            Window.Location.Href = Uri.Join("pages", ThemePages.DefaultPageName + ".html");
        }
        /// <summary>
        /// Uri.Front of the current address plus '/'; LocalUrl strips this prefix.
        /// </summary>
        public static string BaseUrl()
        {
            return Uri.Front(Window.Location.Href) + "/";
        }
        public static string PublishedUrl()
        {
            return Uri.Join("pages", CurrentPageName + ".html");
        }
        /// <summary>
        /// Indexes Pages.pages by CurrentPageName; this throws if Pages is not loaded.
        /// </summary>
        public static PageD CurrentPage
        {
            get { return Pages.pages[CurrentPageName]; }
        }
        /// <summary>
        /// Any exception, such as Pages not loaded or no entry for CurrentPageName, makes this
        /// true.
        /// </summary>
        public static bool IsAdmin
        {
            get
            {
                try
                {
                    return CurrentPage.Admin;
                }
                catch
                {
                    return true;
                }
            }
        }
        [PreserveCase()]
        [PreserveName()]
        public static bool IsCurateUrl(string url)
        {
            // Prefix test only: 'master.html?page=a' is true, '/master.html' is false.
            return url.IndexOf(MasterPage) == 0;
        }
        public static string LocalUrl(string url)
        {
            if (!((RegularExpression)Script.Literal("/^https?:\\/\\//")).Test(url))
                return url;
            else if (url.IndexOf(BaseUrl()) == 0)
                return url.Substr(BaseUrl().Length);
            return null;
        }
        // Attempt to add smarts to a given url
        //		- Page names are turned into 'master.html?page=XXXX' urls
        //		- 'www.XXXX' urls turn into 'http://www.XXXX'
        [PreserveName()]
        [PreserveCase()]
        public static string SmartUrl(string url)
        {
            // Tests run in order, and the first match wins. 'base: foo.html' returns 'foo.html'
            // with its 'base:' prefix and spaces removed. A name is reduced with SafeFileName
            // before the page lookup, so its result must be a key of Pages.pages.
            try
            {
                if (((RegularExpression)Script.Literal("/^www\\./i")).Test(url))
                    return "http://" + url;
                if (((RegularExpression)Script.Literal("/^base:/")).Test(url))
                    return url.Substr(5).Trim();
                if (((RegularExpression)Script.Literal("/^https?:\\/\\//i")).Test(url))
                    return url;
                if (SafePageRx.Test(Uri.Ext(url)))
                    return url;

                string pageName = Nsb.Classes.Strings.SafeFileName(url);
                if (ThemePages.Pages.pages[pageName] != null)
                    return Nsb.Classes.Uri.AddPair(ThemePages.MasterPage, "page", pageName);
            }
            catch
            {

            }
            // Reached when nothing matched or a lookup threw; the document gets UnknownUrlEv with
            // the url, and the url is returned unchanged.
            jQuery.Document.Trigger(UnknownUrlEv, (object[])(object)url);
            return url;
        }
        [PreserveName()]
        [PreserveCase()]
        public static string UnSmartUrl(string url)
        {
            try
            {
                // A master.html url becomes the Face of the page named by its page parameter, or
                // of the default page when there is none; a missing page throws and the catch
                // returns the url.
                if (IsCurateUrl(url))
                    return ThemePages.Pages.pages[Nsb.Classes.Uri.GetValue(url, "page") ?? ThemePages.DefaultPageName].Face;

                // Every path after the master.html case returns the url unchanged, so only curate
                // urls are altered.
                if (((RegularExpression)Script.Literal("/^https?:\\/\\//i")).Test(url))
                    return url;
                if (SafePageRx.Test(Uri.Ext(url)))
                    return url;

                return url;
            }
            catch
            {
                return url;
            }
        }
        /// <summary>
        /// Both wrappers pass straight to UriParse, which calls back into SmartUrl and UnSmartUrl.
        /// </summary>
        public static string ParseEditToAnchors(string txt)
        {
            return UriParse.ParseEditToAnchors(txt);
        }
        public static string ParseAnchorsToEdit(string txt)
        {
            return UriParse.ParseAnchorsToEdit(txt);
        }
        public static void SetDevRefresh()
        {
            // One-shot flag, cleared by ConsumeDevRefresh.
            Nsb.Storage.SetLocal("DevRefresh", true);
        }
        public static bool ConsumeDevRefresh
        {
            get
            {
                // Reads the flag and clears it, so a second read right after returns false.
                bool refresh = (bool)Nsb.Storage.GetLocal("DevRefresh");
                Nsb.Storage.SetLocal("DevRefresh", false);
                return refresh;
            }
        }
    }
}
