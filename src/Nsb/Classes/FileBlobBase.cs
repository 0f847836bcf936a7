/*
 * Loads blobs from the server with GET and writes or deletes them with POST to file.php, each call
 * being one step of an Await chain. Each method takes the Await it belongs to and ends by calling
 * Done or Throw on it, so a chain goes on only after the request returns. Load puts the data it
 * receives into awp.Result before Done; Post leaves Result as it is.
 */
using System;
using Awaiter;
using jQueryApi;
using ThemeChain;

namespace Nsb.Classes
{
  /// <summary>
  /// Blobs are files under ThemeBase.AppUri on the server, named partitionKey/rowKey. A load that
  /// fails, a missing blob too, raises "Blob Load Error".
  /// </summary>
  public class FileBlobBase
  {
    /// <summary>
    /// Read once, from the JSON under the local storage key "DevPassword", so it is null when that
    /// key is missing; Post sends it with every write.
    /// </summary>
    public static string Password = (string)Storage.GetLocal("DevPassword");

    public static void RetrieveBlobStringAw(Await awp, string partitionKey, string rowKey)
    {
      // With dataType "text" the Result is the raw string, which Master parses itself.
      Load(awp, partitionKey, rowKey, "text");
    }

    public static void RetrieveBlobAw(Await awp, string partitionKey, string rowKey)
    {
      // With dataType "json" jQuery parses the reply, so the Result is already an object or an
      // array.
      Load(awp, partitionKey, rowKey, "json");
    }

    private static void Load(Await awp, string partitionKey, string rowKey, string dataType)
    {
      // With cache false, jQuery adds a time parameter to each GET, so a blob that was just stored
      // is read fresh.
      jQuery.Ajax((jQueryAjaxOptions)(object)new Dictionary(
        "url", Uri.Join(ThemeBase.AppUri, partitionKey, rowKey),
        "dataType", dataType,
        "cache", false,
        "success", (Action<object>)delegate(object data)
        {
          awp.Result = data;
          awp.Done();
        },
        "error", (Action)delegate { awp.Throw("Blob Load Error"); }));
    }

    /// <summary>
    /// Stores item's content as partitionKey/rowKey; with backup the content before is kept.
    /// </summary>
    public static void StoreBlobStringAw(Await awp, Dictionary item)
    {
      Post(awp, "store", item);
    }

    public static void EmptyFolderAw(Await awp, string path, bool recursive)
    {
      Post(awp, "empty", new Dictionary("path", path, "recursive", recursive));
    }

    public static void DeleteItemAw(Await awp, string partitionKey, string rowKey)
    {
      Post(awp, "delete", new Dictionary("partitionKey", partitionKey, "rowKey", rowKey));
    }

    private static void Post(Await awp, string op, Dictionary data)
    {
      // These keys are written into the caller's dictionary, so an item given to StoreBlobStringAw
      // also gains op and password.
      data["op"] = op;
      data["password"] = Password;
      jQuery.Ajax((jQueryAjaxOptions)(object)new Dictionary(
        "url", Uri.Join(ThemeBase.AppUri, "file.php"),
        "type", "POST",
        "data", data,
        "success", (Action)awp.Done,
        "error", (Action)delegate { awp.Throw("Blob Store Error"); }));
    }
  }
}
