using System.IO;

namespace WpfAnimatedGif.Decoding
{
	internal class GifGraphicControlExtension : GifExtension
	{
		internal override GifBlockKind Kind => GifBlockKind.Control;

		/// <summary>
		/// Runs after the label 249: the fixed fields come as one sub-block (size 4: packed fields,
		/// delay, transparent colour index), then the 0 terminator.
		/// </summary>
		internal static GifGraphicControlExtension ReadGraphicsControl(Stream stream)
		{
			GifHelpers.SkipDataBlocks(stream);
			return new GifGraphicControlExtension();
		}
	}
}
