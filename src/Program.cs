using System.IO;
using System.Xml.Serialization;

using Calbelia.Pen.Document;
using Calbelia.Pen.DocumentRenderer;
using Calbelia.Pen.ApplicationHandlers.MAPIHandler;

namespace Calbelia.Pen
{
	/// <summary>
	/// The console program: emails the pages of the document in the XML file named on its command line
	/// </summary>
	public class LProgram
	{
		public static void Main(string[] aArgs)
		{
			LDocument[] pages;
			using (StreamReader reader = File.OpenText(aArgs[0]))
				pages = (LDocument[])new XmlSerializer(typeof(LDocument[])).Deserialize(reader);

			LDocumentRenderer first = new LDocumentRenderer(pages[0]);
			for (int i = 1; i < pages.Length; i++)
				first.OtherPages.Add(new LDocumentRenderer(pages[i]));
			new LMAPIHandler().CreateMail(first);
		}
	}
}
