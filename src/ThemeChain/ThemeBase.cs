using System.Runtime.CompilerServices;
using Nsb;

namespace ThemeChain
{
  [IgnoreNamespace]
  public class ThemeBase
  {
    public static bool GodMode = (bool)Storage.GetLocal("GodMode");
    // Where the server keeps the blobs and its scripts, from the page's folder.
    public static string AppUri = "data";
    public static string MediaImgUri = "images";
    public static string KeyPrefix = "Theme";
    public static bool Reloading;
  }
}
