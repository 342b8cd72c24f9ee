/*
 * Reads the label byte that follows the extension introducer and hands the stream to the matching
 * extension reader. Only the plain-text reader receives the control extensions and the
 * metadata-only flag, and any unlisted label throws.
 */
using System.Collections.Generic;
using System.IO;

namespace WpfAnimatedGif.Decoding
{
	internal abstract class GifExtension : GifBlock
	{
		/// <summary>
		/// GifBlock.ReadBlock compares the introducer byte with this value to decide whether to
		/// call ReadExtension.
		/// </summary>
		internal const int ExtensionIntroducer = 33;

		internal static GifExtension ReadExtension(Stream stream, IEnumerable<GifExtension> controlExtensions, bool metadataOnly)
		{
			var label = stream.ReadByte();
			if (label < 0)
				throw GifHelpers.UnexpectedEndOfStreamException();

			switch (label)
			{
				case 249:
					return GifGraphicControlExtension.ReadGraphicsControl(stream);
				case 254:
					return GifCommentExtension.ReadComment(stream);
				case 1:
					return GifPlainTextExtension.ReadPlainText(stream, controlExtensions, metadataOnly);
				case 255:
					return GifApplicationExtension.ReadApplication(stream);
				default:
					throw GifHelpers.UnknownExtensionTypeException(label);
			}
		}
	}
}
