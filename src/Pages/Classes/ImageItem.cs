/*
 * Plain record of one image's locations, thumbnail and pixel dimensions.
 */
using System.Runtime.CompilerServices;

namespace Pages.Classes
{
	[IgnoreNamespace]
	public sealed class ImageItem
	{
		public string Path;
		public string Master;
		public string Source;
		public string Thumb;
		public int Width;
		public int Height;
	}
}
