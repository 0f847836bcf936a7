/*
 * Declares a delegate type that takes no arguments and returns a jQueryObject.
 */
using System.Html;
using jQueryApi;

namespace MinionsEdit.Classes
{
    public delegate jQueryObject DragHelperDelegate();
}
