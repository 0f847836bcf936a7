/*
 * Uploads the image files that the user picks, then updates the image data of each one through
 * ImageManager. Another path rescans a stored folder and updates the data of every image name in
 * it. Both paths build Await chains, so the uploads and updates run one after another.
 */
using System;
using System.Runtime.CompilerServices;
using Awaiter;
using jQueryApi;
using Nsb.Classes;
using Pages.Classes;
using ThemeChain;

/// <summary>
/// Adds the images the user picks to pg/images, and brings the image catalogue in line with the
/// images stored there.
/// </summary>
[IgnoreNamespace]
public class PhotoUploadViewer
{
  /// <summary>
  /// Accepts names ending in jpg, jpeg, png, gif or webp, in any case, but not names that start
  /// with "tn.".
  /// </summary>
  private static readonly RegularExpression ImageRx = (RegularExpression)Script.Literal("/^(?!tn\\.).+\\.(jpe?g|png|gif|webp)$/i");

  static PhotoUploadViewer()
  {
    // Anything that triggers "UploadImgEv" on the document opens the file chooser.
    jQuery.Document.Bind("UploadImgEv", UploadImgEv);
  }

  public static void UploadImgEv(jQueryEvent e)
  {
    // The input is never added to the page; Click opens the chooser and Change fires once files
    // are picked.
    jQueryObject input = jQuery.FromHtml("<input type='file' accept='image/*' multiple/>");
    input.Change(delegate
    {
      Await awx = new Await();
      foreach (object file in (object[])Script.Literal("{0}[0].files", input))
        awx.AddAw(UploadAw, file);
      awx.Commit();
    }).Click();
  }

  private static void UploadAw(Await awp, object file)
  {
    string path = Uri.Join(ThemePages.ImagesPartitionKey, Strings.SafeFileName((string)Script.Literal("{0}.name", file)));
    // processData and contentType false make jQuery send the File object as the raw request body,
    // with the file path in the query.
    jQuery.Ajax((jQueryAjaxOptions)(object)new Dictionary(
      "url", Uri.Join(ThemeBase.AppUri, "file.upload.php").AddPair("file", path),
      "type", "POST",
      "data", file,
      "processData", false,
      "contentType", false,
      "success", (Action)delegate { ImageManager.UpdateImageDataAw(awp, Uri.Join(ThemeBase.AppUri, path)); }));
  }

  [PreserveCase]
  public static void UpdateDirImagesEv(jQueryEvent e, Dictionary opts)
  {
    string path = (string)opts["Path"];
    new Await()
      .AddAw(FileBlobBase.RetrieveBlobAw, path, "")
      .AddDx(delegate(Await aw)
      {
        // These steps are added to the chain that is running, and AddDx's Done then reaches them,
        // so each image is updated in turn after this step.
        foreach (string name in (string[])aw.Result)
          if (ImageRx.Test(name)) aw.AddAw(ImageManager.UpdateImageDataAw, Uri.Join(ThemeBase.AppUri, path, name));
      })
      .Commit();
  }
}
