using System.Collections.Generic;
using System.IO;

namespace WpfAnimatedGif.Decoding
{
	internal class GifPlainTextExtension : GifExtension
	{
		internal override GifBlockKind Kind => GifBlockKind.GraphicRendering;

		/// <summary>
		/// Runs after the label 1: the fixed fields come as one sub-block (size 12: text grid
		/// position and size, cell size, colours), then the text in data sub-blocks and the 0
		/// terminator.
		/// </summary>
		internal static GifPlainTextExtension ReadPlainText(Stream stream, IEnumerable<GifExtension> controlExtensions, bool metadataOnly)
		{
			GifHelpers.SkipDataBlocks(stream);
			return new GifPlainTextExtension();
		}
	}
}
