using System.Collections;
using System.Drawing;

using Calbelia.Pen.Document;

namespace Calbelia.Pen.DocumentRenderer
{
	/// <summary>
	/// Renders one page of a pen document
	/// </summary>
	public class LDocumentRenderer
	{
		public LDocumentRenderer(LDocument aDocument)
		{
			Document = aDocument;
		}

		public LDocument Document { get; private set; }

		/// <summary>
		/// The renderers of the other pages of the same document
		/// </summary>
		public ArrayList OtherPages = new ArrayList();

		/// <summary>
		/// Draws the page's strokes in black
		/// </summary>
		public void Draw(Graphics aGraphics)
		{
			foreach (Point[] stroke in Document.Strokes)
			{
				// A lone point is a tap of the pen, not a line.
				if (stroke.Length > 1)
					aGraphics.DrawLines(Pens.Black, stroke);
			}
		}
	}
}
