using System;
using System.Collections;
using System.Resources;
using Microsoft.Win32;

using Calbelia.Pen.DocumentRenderer;

namespace Calbelia.Pen.Utils
{
	/// <summary>
	/// Orders the pages of a document
	/// </summary>
	public class SortHelper
	{
		/// <summary>
		/// The renderer and its other pages, keyed by page number
		/// </summary>
		public static SortedList SortByPageNumber(LDocumentRenderer aDocRend)
		{
			SortedList pages = new SortedList();
			pages.Add(aDocRend.Document.PageNumber, aDocRend);
			foreach (LDocumentRenderer page in aDocRend.OtherPages)
				pages.Add(page.Document.PageNumber, page);
			return pages;
		}
	}

	/// <summary>
	/// Reads the program's settings from the registry, under Software\Calbelia\Pen
	/// </summary>
	public class LRegManager
	{
		public enum RegEnum
		{
			EMAIL_ADVERTISEMENT
		}

		/// <summary>
		/// Reads the value named after aName from the current user's (or else the local machine's)
		/// settings; aValue stays as it is where the value is not set
		/// </summary>
		public static void GetValue(RegEnum aName, ref int aValue, bool aCurrentUser)
		{
			using (RegistryKey key = (aCurrentUser ? Registry.CurrentUser : Registry.LocalMachine).OpenSubKey(@"Software\Calbelia\Pen"))
			{
				object value = key == null ? null : key.GetValue(aName.ToString());
				if (value != null)
					aValue = Convert.ToInt32(value);
			}
		}
	}

	/// <summary>
	/// The packages of the program's texts
	/// </summary>
	public enum UIPackage
	{
		Application
	}

	/// <summary>
	/// Reads the program's texts from its embedded resources, one resource file a package
	/// </summary>
	public class LResManager
	{
		public static string GetString(UIPackage aPackage, string aName)
		{
			return new ResourceManager("Calbelia.Pen.Resources." + aPackage, typeof(LResManager).Assembly).GetString(aName);
		}
	}

	/// <summary>
	/// A warning, reported on standard error
	/// </summary>
	public class EWARNING
	{
		public EWARNING(string aMessage)
		{
			Console.Error.WriteLine("Warning: " + aMessage);
		}
	}
}
