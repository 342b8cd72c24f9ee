/*
 * Rasterizes a vector DrawingImage into a BitmapImage. The drawing is rendered through a
 * DrawingVisual into a 96-DPI Pbgra32 bitmap sized to its bounds, encoded as PNG into a memory
 * stream, and decoded back from that stream.
 */
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Моя_ячейка.Tools
{
    internal class ToolsImage
    {
        public static BitmapImage ConvertDrawingToBitmapImage(DrawingImage drawingImage)
        {
            // The bounds are truncated to int, so a 120.7 by 40.2 drawing gives a 120 by 40 pixel
            // bitmap.
            RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap(
                (int)drawingImage.Drawing.Bounds.Width,
                (int)drawingImage.Drawing.Bounds.Height,
                96, 96,
                PixelFormats.Pbgra32);

            DrawingVisual drawingVisual = new DrawingVisual();
            // Disposing the context closes it, which commits the drawing so that Render sees it.
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                drawingContext.DrawDrawing(drawingImage.Drawing);
            }

            renderTargetBitmap.Render(drawingVisual);

            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));

            MemoryStream ms = new MemoryStream();
            encoder.Save(ms);
            BitmapImage bitmapImage = new BitmapImage();
            // Rewinds the stream after Save; otherwise the decoder would start reading at its end.
            ms.Seek(0, SeekOrigin.Begin);
            bitmapImage.BeginInit();
            bitmapImage.StreamSource = ms;
            bitmapImage.EndInit();
            return bitmapImage;
        }
    }
}
