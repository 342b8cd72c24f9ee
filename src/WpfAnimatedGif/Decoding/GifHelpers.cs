using System.IO;

namespace WpfAnimatedGif.Decoding
{
	internal static class GifHelpers
	{
		/// <summary>
		/// Reads exactly count bytes. A stream that ends first throws.
		/// </summary>
		internal static byte[] ReadBytes(Stream stream, int count)
		{
			var bytes = new byte[count];
			if (stream.ReadAtLeast(bytes, count, false) < count)
				throw UnexpectedEndOfStreamException();
			return bytes;
		}

		/// <summary>
		/// Data sub-blocks: a size byte, then that many bytes, until a size of 0, which is read too.
		/// </summary>
		internal static void SkipDataBlocks(Stream stream)
		{
			int size;
			while ((size = stream.ReadByte()) > 0)
				ReadBytes(stream, size);
			if (size < 0)
				throw UnexpectedEndOfStreamException();
		}

		internal static Exception UnexpectedEndOfStreamException()
		{
			return new EndOfStreamException("Unexpected end of stream before trailer was reached");
		}

		internal static Exception UnknownBlockTypeException(int blockId)
		{
			return new InvalidDataException($"Unknown block type: 0x{blockId:x2}");
		}

		internal static Exception UnknownExtensionTypeException(int extensionLabel)
		{
			return new InvalidDataException($"Unknown extension type: 0x{extensionLabel:x2}");
		}
	}
}
