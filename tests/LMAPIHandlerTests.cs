/*
 * Runs the built program under mono as a child process on an edited copy of pages.xml, then checks
 * the text it prints: the header fields, attachment order, the rendered page image and the effect
 * of the registry setting. One test instead calls CreateMail in process and watches standard
 * error. The tests share the temporary folder and the current user's registry key.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Microsoft.Win32;
using Xunit;

using Calbelia.Pen.Document;
using Calbelia.Pen.DocumentRenderer;
using Calbelia.Pen.ApplicationHandlers.MAPIHandler;

namespace Calbelia.Pen.Tests
{
	/// <summary>
	/// Runs the program on tests/pages.xml, changed as each test needs, with the mail client's
	/// stand-in on LD_LIBRARY_PATH, and reads the message that the stand-in prints
	/// </summary>
	public class LMAPIHandlerTests
	{
		private static string Run(Action<LDocument> aChangePageOne)
		{
			XmlSerializer xml = new XmlSerializer(typeof(LDocument[]));
			LDocument[] pages;
			using (StreamReader reader = File.OpenText("pages.xml"))
				pages = (LDocument[])xml.Deserialize(reader);
			// The element at index 1 is the one the tests edit and call page one.
			aChangePageOne(pages[1]);
			string file = Path.GetTempFileName();
			using (StreamWriter writer = File.CreateText(file))
				xml.Serialize(writer, pages);

			ProcessStartInfo start = new ProcessStartInfo("mono", typeof(LMAPIHandler).Assembly.Location + " " + file);
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.RedirectStandardError = true;
			using (Process program = Process.Start(start))
			{
				// The 30 second limit keeps a hung run from blocking the suite; the process is
				// killed before the assertion fails.
				bool ended = program.WaitForExit(30000);
				if (!ended)
					program.Kill();
				File.Delete(file);
				Assert.True(ended, "the program did not end");
				// Standard error is appended so that warnings show up in the same text.
				return program.StandardOutput.ReadToEnd() + program.StandardError.ReadToEnd();
			}
		}

		[Fact]
		public void MailsThePagesInOrderWithTheTagsOfPageOne()
		{
			// The image is deleted first so that the pixel check reads a file this run wrote;
			// (300, 600) lies inside the 600 by 800 bitmap.
			string image = Path.Combine(Path.GetTempPath(), "Page1.png");
			File.Delete(image);
			string mail = Run(aPage => { });
			Assert.Contains("To: anna@example.com\nBcc: carl@example.com\nCc: ben@example.com\nSubject: Meeting notes\n\n   \n", mail);
			Assert.True(mail.IndexOf("Attachment: Page1.png") < mail.IndexOf("Attachment: Page2.png"));
			using (Bitmap page = new Bitmap(image))
				Assert.Equal(Color.Black.ToArgb(), page.GetPixel(300, 600).ToArgb());
		}

		[Fact]
		public void EmptyToGivesQuestionMark()
		{
			string mail = Run(aPage => aPage.EditableEmbeddedTags.To = "");
			Assert.Contains("To: ?\n", mail);
		}

		[Fact]
		public void AdvertisementSettingPutsItsLinesInTheBody()
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Calbelia\Pen"))
				key.SetValue("EMAIL_ADVERTISEMENT", 1);
			try
			{
				string mail = Run(aPage => { });
				Assert.Contains("Subject: Meeting notes\n\n\n\n\nThese pages were written", mail);
				Assert.Contains("Calbelia Pen: write it by hand, send it at once.\nAttachment: Page1.png", mail);
			}
			finally
			{
				// Removing the value in finally keeps the setting from leaking into the other
				// tests.
				using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Calbelia\Pen"))
					key.DeleteValue("EMAIL_ADVERTISEMENT");
			}
		}

		[Fact]
		public async Task FailureBeforeSendingIsAWarningAndCreateMailReturns()
		{
			LDocument page = new LDocument();
			// A null To field is meant to make CreateMail fail before anything is sent.
			page.EditableEmbeddedTags.To = null;
			StringWriter error = new StringWriter();
			TextWriter standardError = Console.Error;
			Console.SetError(error);
			try
			{
				Task<bool> mail = Task.Run(() => new LMAPIHandler().CreateMail(new LDocumentRenderer(page)));
				// The 10 second race turns a hang into a test failure instead of a stuck run.
				Assert.Same(mail, await Task.WhenAny(mail, Task.Delay(10000)));
				Assert.True(await mail);
			}
			finally
			{
				Console.SetError(standardError);
			}
			Assert.StartsWith("Warning: ", error.ToString());
		}
	}
}
