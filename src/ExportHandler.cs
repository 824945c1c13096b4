using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

using Calbelia.Pen.DocumentRenderer;

namespace Calbelia.Pen.ApplicationHandlers.ExportHandler
{
	/// <summary>
	/// Exports pages as images
	/// </summary>
	public class LImageHelper
	{
		/// <summary>
		/// Draws the page black on white into PageN.png in the temporary folder
		/// </summary>
		/// <returns>the image's path</returns>
		public static string CreateTemporaryImage(LDocumentRenderer aDocRend)
		{
			string path = Path.Combine(Path.GetTempPath(), "Page" + aDocRend.Document.PageNumber + ".png");
			using (Bitmap image = new Bitmap(600, 800))
			using (Graphics graphics = Graphics.FromImage(image))
			{
				graphics.Clear(Color.White);
				aDocRend.Draw(graphics);
				image.Save(path, ImageFormat.Png);
			}
			return path;
		}
	}
}
