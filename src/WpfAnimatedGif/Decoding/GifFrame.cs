using System.Collections.Generic;
using System.IO;

namespace WpfAnimatedGif.Decoding
{
	internal class GifFrame : GifBlock
	{
		internal override GifBlockKind Kind => GifBlockKind.GraphicRendering;

		/// <summary>
		/// Runs after the 44 introducer: the 9-byte image descriptor (left, top, width, height,
		/// packed fields), the local colour table when the top bit of the packed fields is set
		/// (3 bytes times 2^(size+1) entries), the LZW minimum code size and the image data
		/// sub-blocks.
		/// </summary>
		internal static GifFrame ReadFrame(Stream stream, IEnumerable<GifExtension> controlExtensions, bool metadataOnly)
		{
			var packedFields = GifHelpers.ReadBytes(stream, 9)[8];
			if ((packedFields & 0x80) != 0)
				GifHelpers.ReadBytes(stream, 3 << ((packedFields & 0x07) + 1));
			GifHelpers.ReadBytes(stream, 1);
			GifHelpers.SkipDataBlocks(stream);
			return new GifFrame();
		}
	}
}
