using System;
using System.Html;
using Awaiter;
using jQueryApi;

namespace Nsb.Classes
{
  /// <summary>
  /// A question over the page. The answer goes into the await's Result: true or false, or for
  /// TextAw the text typed, or false. "Asking" and "AskingDone" are triggered on the document.
  /// </summary>
  public class Ask
  {
    private Await _awp;
    private jQueryObject _box;
    private jQueryObject _input;

    public void OkCancelAw(Await awp, string msg)
    {
      Show(awp, msg, null);
    }

    public void TextAw(Await awp, Dictionary opts)
    {
      Show(awp, (string)opts["Msg"], jQuery.FromHtml("<input type='text'/>"));
    }

    private void Show(Await awp, string msg, jQueryObject input)
    {
      _awp = awp;
      _input = input;
      _box = jQuery.FromHtml("<div class='Ask AboveHider'/>").Html(msg).AppendTo(Document.Body);
      if (input != null) input.AppendTo(_box);
      jQueryObject ok = jQuery.FromHtml("<button class='ok'/>").Html("OK").AppendTo(_box).Click(delegate { Answer(true); });
      jQuery.FromHtml("<button class='cancel'/>").Html("Cancel").AppendTo(_box).Click(delegate { Answer(false); });
      _box.Bind("keydown", delegate(jQueryEvent e)
      {
        if (e.Which != 13 && e.Which != 27) return;
        e.CancelEvent();
        Answer(e.Which == 13);
      });
      (input ?? ok).Focus();
      jQuery.Document.Trigger("Asking");
    }

    private void Answer(bool ok)
    {
      _awp.Result = ok && _input != null ? (object)_input.GetValue() : ok;
      _box.Remove();
      jQuery.Document.Trigger("AskingDone");
      _awp.Done();
    }
  }
}
