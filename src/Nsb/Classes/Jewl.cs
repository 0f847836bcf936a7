using System;
using System.Runtime.CompilerServices;
using jQueryApi;

namespace Nsb.Classes
{
  /// <summary>
  /// jQuery UI's draggable and position on a jQuery object.
  /// </summary>
  [Imported]
  public class Jewl : jQueryObject
  {
    public extern Jewl Draggable(Dictionary options);
    public extern Jewl Position(Dictionary options);
  }

  /// <summary>
  /// A place on the page, as jQuery's offset gives it.
  /// </summary>
  [Imported]
  public sealed class Pos
  {
    public int Top;
    public int Left;
  }
}
