namespace WpfAnimatedGif.Decoding
{
	/// <summary>
	/// The block categories of the GIF89a specification.
	/// </summary>
	internal enum GifBlockKind
	{
		Control,
		GraphicRendering,
		SpecialPurpose
	}
}
