namespace Minions.Classes
{
  /// <summary>
  /// The base of the panels that act on the page.
  /// </summary>
  public class Actor
  {
  }
}
