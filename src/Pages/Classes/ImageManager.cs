/*
 * Maintains the theme's images blob, a JSON dictionary of image records keyed by local path or
 * external URL. Updates load an image off-screen to measure it, then rewrite its record through
 * FileManager's read-modify-write; thumbnails are requested from a server script.
 */
using System;
using System.Collections.Generic;
using System.Html;
using System.Runtime.CompilerServices;

using jQueryApi;

using Awaiter;
using Nsb.Classes;
using Qualeza.Classes;

namespace Pages.Classes
{
	using Data = Dictionary<string, ImageItem>;

	[IgnoreNamespace]
	public class ImageManager : FileBlobBase
	{
		public static void ThumbToFullAw(Await awp, string url)
		{
			// The input URL stays the result when loading fails or no thumbnail matches.
			awp.Result = url;

			new Await()
				.AddAw(RetrieveBlobAw, ThemeChain.ThemePages.ImagesPartitionKey, ThemeChain.ThemePages.ImagesRowKey)
				.HandleDl("Blob Load Error", Await.FinishAw)
				.AddDx(delegate(Await aw)
				{
					var imagesD = (Data) (aw.Result ?? new Dictionary());

					foreach (var k in imagesD)
					{
						// First matching item wins; Path is preferred, and Source covers external
						// images.
						if (k.Value.Thumb == url)
						{
							awp.Result = k.Value.Path ?? k.Value.Source;
							return;
						}
					}
				})
				.Commit(awp);
		}

		public static void UpdateImageDataAw(Await awp, string url)
		{
			jQueryObject img = null;

			new Await()
				.AddDx(delegate(Await aw)
				{
					// Placed off-screen so the browser loads the image unseen; a nonzero height
					// then signals it is loaded.
					img = jQuery.FromHtml("<img style='position:absolute;top:-50000px;'/>")
						.Attribute("src", url)
						.AppendTo(Document.Body);
				})
				.WaitDx(() => img.GetHeight() > 0)
				.AddAw(FileManager.UpdateFileAw, ThemeChain.ThemePages.ImagesPartitionKey, ThemeChain.ThemePages.ImagesRowKey, delegate(object imagesD, object[] imagesO)
				{
					imagesD = imagesD ?? new Dictionary();
					// Storing the dictionary, empty when the blob is missing, in the output slot
					// makes it the saved content.
					imagesO[0] = imagesD;

					var images = (Data) imagesD;

					string local = ThemeChain.ThemePages.LocalUrl(url);

					var item = images[local ?? url] ?? new ImageItem();

					if (local != null)
					{
						item.Path   = local;
						item.Master = local;
						item.Source = local;
						// Existing thumbnails are kept; otherwise the thumbnail source is the path
						// minus the app root and its following slash.
						item.Thumb  = item.Thumb ?? CreateThumbnail(local.Substr(ThemeChain.ThemeBase.AppUri.Length + 1));
					}
					else
					{
						item.Source = url;
						item.Thumb  = item.Thumb ?? CreateThumbnail(url);
					}

					item.Width  = img.GetWidth();
					item.Height = img.GetHeight();

					images[local ?? url] = item;

					img.Remove();
				})
				.Commit(awp);
		}

		public static void ClearThumbsAw(Await awp)
		{
			new Await()
				.AddAw(FileManager.UpdateFileAw, ThemeChain.ThemePages.ImagesPartitionKey, ThemeChain.ThemePages.ImagesRowKey, delegate(object imagesD, object[] imagesO)
				{
					imagesD = imagesD ?? new Dictionary();
					imagesO[0] = imagesD;

					var images = (Data) imagesD;

					foreach (var k in images)
					{
						if (k.Value.Thumb != null)
						{
							// Deletions are started without waiting; thumbs are cleared and the
							// dictionary saved regardless.
							DeleteImageAw(Await.AsyncAw, k.Value.Thumb);
							k.Value.Thumb = null;
						}
					}
				})
				.Commit(awp);
		}

		public static void DeleteImageAw(Await awp, string url)
		{
			// Splits the URL into its folder relative to the app root and its file name.
			DeleteItemAw(awp, Nsb.Classes.Uri.Front(url).Substr(ThemeChain.ThemeBase.AppUri.Length + 1), Nsb.Classes.Uri.End(url));
		}

		public static string CreateThumbnail(string url)
		{
			string originalFile = Nsb.Classes.Uri.End(url);
			// External URLs get a fresh id plus the original extension; local files keep their
			// name, under a tn. prefix.
			string thumbFile    = Nsb.Classes.Uri.Join(@"pg/images", "tn." + (Nsb.Classes.Uri.IsHttp(url) ? Formulas.NewId + Nsb.Classes.Uri.Ext(originalFile) : originalFile));

			jQuery.Ajax(new jQueryAjaxOptions {
				Url = Nsb.Classes.Uri.Join(ThemeChain.ThemeBase.AppUri, "file.thumbnail.php"),
				DataType = "json",
				Type = "GET",
				Data = new Dictionary(new object[] {
					"source", url,
					"file", thumbFile,
					"width", 100,
					"password", Password,
				}),
				Success = delegate(object o, string runStatus, jQueryXmlHttpRequest it)
				{
				},
				Error = delegate(jQueryXmlHttpRequest it, string runStatus, Exception ex)
				{
				}
			});

			// Returned before the unawaited thumbnail request finishes, and its outcome is
			// ignored, so the file may not exist yet.
			return Nsb.Classes.Uri.Join(ThemeChain.ThemeBase.AppUri, thumbFile);
		}
	}
}
