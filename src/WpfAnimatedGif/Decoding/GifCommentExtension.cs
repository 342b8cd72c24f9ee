using System.IO;

namespace WpfAnimatedGif.Decoding
{
	internal class GifCommentExtension : GifExtension
	{
		internal override GifBlockKind Kind => GifBlockKind.SpecialPurpose;

		/// <summary>
		/// Runs after the label 254: the comment text in data sub-blocks, then the 0 terminator.
		/// </summary>
		internal static GifCommentExtension ReadComment(Stream stream)
		{
			GifHelpers.SkipDataBlocks(stream);
			return new GifCommentExtension();
		}
	}
}
