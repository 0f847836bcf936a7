/*
 * Converts links both ways between HTML anchors and the edit syntax '(( name = target ))' or '((
 * name ))'. ParseEditToAnchors hands each edit link to Anchor. Anchor turns a 'method:' target
 * into a Master.DoMethod href, and any other target into a url passed through ThemePages.SmartUrl
 * and HTML-escaped. ParseAnchorsToEdit hands each anchor to Unanchor, which undoes the escaping,
 * the method href and SmartUrl. The two static patterns are shared by every call.
 */
using System;
using System.Runtime.CompilerServices;
using DomElement = Nsb.Classes.DomElement;
using RegularExpression = System.RegularExpression;
using Strings = Nsb.Classes.Strings;
using ThemePages = ThemeChain.ThemePages;
using Uri = Nsb.Classes.Uri;

namespace Pages.Classes
{
    [IgnoreNamespace]
    public class UriParse
    {
        /// <summary>
        /// Case-insensitive; 'method: Foo.Bar' captures 'Foo.Bar'.
        /// </summary>
        static readonly RegularExpression ClassActionRx = (RegularExpression)Script.Literal("/method:\\s*([a-z\\d.]+)/i");
        /// <summary>
        /// Matches the href Anchor writes for a method target and captures 'Foo.Bar'; the name must
        /// contain one dot.
        /// </summary>
        static readonly RegularExpression UnClassActionRx = (RegularExpression)Script.Literal("/javascript:\\s*Master.DoMethod\\(['\"](\\w+\\.[\\w\\d]+)['\"]\\)/");

        [AlternateSignature]
        extern static string Unanchor(string match);
        static string Unanchor(string match, string href, string text)
        {
            // Link text containing '=' is wrapped in double quotes so the edit pattern reads it as
            // one quoted name, e.g. a=b becomes "a=b"; other text is only trimmed.
            string nm = text.ReplaceRegex(
                (RegularExpression)Script.Literal("/([\\s\\S]*?=[\\s\\S]*?$)|([^=]*$)/"),
                (StringReplaceCallback)Script.Literal("function(x,x1,x2){return x1?'\"'+jQuery.trim(x1)+'\"':jQuery.trim(x2);}"));
            // The href holds the url as HrefAttr escaped it; it is unescaped so each round trip
            // gives the same url.
            href = href.ReplaceRegex((RegularExpression)Script.Literal("/&quot;/g"), "\"")
                .ReplaceRegex((RegularExpression)Script.Literal("/&lt;/g"), "<")
                .ReplaceRegex((RegularExpression)Script.Literal("/&gt;/g"), ">")
                .ReplaceRegex((RegularExpression)Script.Literal("/&amp;/g"), "&");
            href = UnClassAction(href) ?? ThemePages.UnSmartUrl(href);
            // An empty href, which HrefAttr gives for javascript: urls, yields '(( name ))' with
            // no target.
            return "(( " + nm + (!String.IsNullOrEmpty(href) ? " = " + href : "") + " ))";
        }
        public static string ParseAnchorsToEdit(string txt)
        {
            txt = txt.ReplaceRegex(
                (RegularExpression)Script.Literal("/<a\\s+.*?href=\"([^\"]*)\"[^>]*?>(.*?)<\\/a>/gi"),
                new StringReplaceCallback(Unanchor));
            return txt;
        }
        [AlternateSignature]
        extern static string Anchor(string match);
        static string Anchor(string match, string nm, string uri)
        {
            // Removes one leading and one trailing quote, so "a=b" from Unanchor returns to a=b.
            nm = nm.Trim().ReplaceRegex(((RegularExpression)Script.Literal("/^[\"']|[\"']$/g")), "");
            string caction;
            if ((caction = ClassAction(uri)) != null)
            {
                return String.Format(
                    "<a class=\"UserLink\" href=\"javascript:Master.DoMethod('{1}');\">{0}</a>",
                    nm, caction);
            }
            string url = ThemePages.SmartUrl(uri);
            string href = HrefAttr(url);
            // Links to master.html stay in the same window; others get target _blank.
            if (ThemePages.IsCurateUrl(url))
                return (string)Script.Literal("'<a class=\"UserLink\" href=\"'+({1})+'\">'+{0}+'</a>'", nm, href);
            else
                return (string)Script.Literal("'<a class=\"UserLink\" href=\"'+({1})+'\" target=\"_blank\">'+{0}+'</a>'", nm, href);
        }
        static string HrefAttr(string url)
        {
            // Whitespace and control characters are stripped only for this test, so ' javascript:'
            // is also caught.
            string plain = url.ReplaceRegex((RegularExpression)Script.Literal("/[\\x00-\\x20]+/g"), "");
            if (((RegularExpression)Script.Literal("/^javascript:/i")).Test(plain))
                return "";
            // & goes first so the entities added after it are not escaped twice.
            return url.ReplaceRegex((RegularExpression)Script.Literal("/&/g"), "&amp;")
                .ReplaceRegex((RegularExpression)Script.Literal("/\"/g"), "&quot;")
                .ReplaceRegex((RegularExpression)Script.Literal("/</g"), "&lt;")
                .ReplaceRegex((RegularExpression)Script.Literal("/>/g"), "&gt;");
        }
        static string ClassAction(string uri)
        {
            ClassActionRx.LastIndex = 0;
            string[] match = ClassActionRx.Exec(uri);
            if (match != null)
                return match[1].Trim();
            return null;
        }
        static string UnClassAction(string uri)
        {
            UnClassActionRx.LastIndex = 0;
            string[] match = UnClassActionRx.Exec(uri);
            if (match != null)
                return String.Format("method:{0}", match[1].Trim());
            return null;
        }
        public static string ParseEditToAnchors(string txt)
        {
            // Name is a quoted string with backslash escapes, or unquoted text without '=' or
            // quotes; the target is captured lazily up to the closing '))'.
            txt = txt.ReplaceRegex(((RegularExpression)Script.Literal("/\\(\\(\\s*?(\"[^\"\\\\]*(?:\\\\[\\s\\S][^\"=\\\\]*)*\"|'[^'\\\\]*(?:\\\\[\\s\\S][^'\\\\]*)*'|[^=\"']+?)\\s*(?:=\\s*([\\s\\S]*?)\\s*\\)\\)|\\s*\\)\\))/gm")), new StringReplaceCallback(Anchor));
            return txt;
        }
    }
}
