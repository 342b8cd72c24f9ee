namespace WpfAnimatedGif.Decoding
{
	/// <summary>
	/// The 59 introducer ends the stream and carries nothing more.
	/// </summary>
	internal class GifTrailer : GifBlock
	{
		internal override GifBlockKind Kind => GifBlockKind.Control;

		internal static GifTrailer ReadTrailer()
		{
			return new GifTrailer();
		}
	}
}
