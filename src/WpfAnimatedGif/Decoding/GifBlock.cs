/*
 * Reads one introducer byte and sends the rest of the block to the extension, frame or trailer
 * reader it selects. The control extensions and the metadata-only flag are passed unchanged to the
 * extension and frame readers.
 */
using System.Collections.Generic;
using System.IO;

namespace WpfAnimatedGif.Decoding
{
	internal abstract class GifBlock
	{
		internal abstract GifBlockKind Kind { get; }

		internal static GifBlock ReadBlock(Stream stream, IEnumerable<GifExtension> controlExtensions, bool metadataOnly)
		{
			var introducer = stream.ReadByte();
			// ReadByte returns -1 at end of stream, so a negative value means the stream ended
			// before a block began.
			if (introducer < 0)
				throw GifHelpers.UnexpectedEndOfStreamException();

			switch (introducer)
			{
				case GifExtension.ExtensionIntroducer:
					return GifExtension.ReadExtension(stream, controlExtensions, metadataOnly);
				case 44:
					return GifFrame.ReadFrame(stream, controlExtensions, metadataOnly);
				case 59:
					return GifTrailer.ReadTrailer();
				default:
					throw GifHelpers.UnknownBlockTypeException(introducer);
			}
		}
	}
}
