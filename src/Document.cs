using System.Drawing;

namespace Calbelia.Pen.Document
{
	/// <summary>
	/// One page of a pen document, as the pen recorded it
	/// </summary>
	public class LDocument
	{
		public int PageNumber { get; set; }
		public LEmbeddedTags EditableEmbeddedTags { get; set; } = new LEmbeddedTags();

		/// <summary>
		/// The pen strokes, each the points that the pen passed through
		/// </summary>
		public Point[][] Strokes { get; set; }
	}

	/// <summary>
	/// The email fields embedded in a document, which the user may edit
	/// </summary>
	public class LEmbeddedTags
	{
		public string Subject { get; set; } = "";
		public string To { get; set; } = "";
		public string Cc { get; set; } = "";
		public string Bcc { get; set; } = "";
	}

	/// <summary>
	/// The copy recipients of a document's email
	/// </summary>
	public class Email
	{
		public string Cc;
		public string Bcc;

		public Email(ref LDocument aDocument)
		{
			Cc = aDocument.EditableEmbeddedTags.Cc;
			Bcc = aDocument.EditableEmbeddedTags.Bcc;
		}
	}
}
