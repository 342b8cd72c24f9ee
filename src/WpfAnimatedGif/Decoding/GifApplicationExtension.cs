using System.IO;

namespace WpfAnimatedGif.Decoding
{
	internal class GifApplicationExtension : GifExtension
	{
		internal override GifBlockKind Kind => GifBlockKind.SpecialPurpose;

		/// <summary>
		/// Runs after the label 255: the fixed fields come as one sub-block (size 11: identifier and
		/// authentication code), then the application data sub-blocks and the 0 terminator.
		/// </summary>
		internal static GifApplicationExtension ReadApplication(Stream stream)
		{
			GifHelpers.SkipDataBlocks(stream);
			return new GifApplicationExtension();
		}
	}
}
