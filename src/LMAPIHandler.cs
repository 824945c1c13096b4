using System;
using System.Collections;
using System.Threading;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;

using Calbelia.Pen.Utils;
using Calbelia.Pen.Document;
using Calbelia.Pen.DocumentRenderer;
using Calbelia.Pen.ApplicationHandlers.ExportHandler;

namespace Calbelia.Pen.ApplicationHandlers.MAPIHandler
{
	/// <summary>
	///  This class handle the creation of email via outlook
	/// </summary>
	public class LMAPIHandler
	{
		/// <summary>
		/// Static, so it holds the main window handle seen after the previous call across all
		/// instances; the poll below compares against it.
		/// </summary>
		private static IntPtr m_LastWnds;

		[DllImport("User32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr FindWindow(String lpClassName, String lpWindowName);

		[DllImport("User32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr GetNextWindow(IntPtr hWnd, int wCmd);

		[DllImport("User32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr GetClassName(IntPtr hWnd, System.Text.StringBuilder lpClassName, int nMaxCount);

		ExtendedMapi.MapiMessage m_MapiMessage;
		int m_iMapiSession = 0;
		SortedList m_slPenDocument;

		/// <summary>
		/// Create an email via MAPI interface
		/// </summary>
		/// <param name="aDocRend"></param>
		/// <returns></returns>
		public bool CreateMail(LDocumentRenderer aDocRend)
		{
			m_slPenDocument = SortHelper.SortByPageNumber(aDocRend);
			// The event is handed to MAPISendMail on the worker thread, and CreateMail blocks on
			// it, so it must exist before the thread starts.
			m_ThreadStartedEvent = new AutoResetEvent(false);
			m_CreateEmailThread = new Thread(new ThreadStart(this.CreateEmailThread));
			m_CreateEmailThread.Name = "OpenMAPIEmail";
			m_CreateEmailThread.Start();

			// wait until the thread was started before, continuing the console process 
			// to avoid terminanting the thread
			m_ThreadStartedEvent.WaitOne();
            //To avoid thread activation issue path 
            // wait for new window to be visible
            Process CurrentProcess = Process .GetCurrentProcess();
            int iCheckActive = 0;

            // Polls up to 10 times at 100 ms, so the caller waits at most about one second for the
            // main window handle to change from the last one recorded.
            while(m_LastWnds == CurrentProcess.MainWindowHandle && iCheckActive++<10)
            {
                System.Threading.Thread.Sleep(100);

                CurrentProcess = Process .GetCurrentProcess();
            }
            if ( m_LastWnds != CurrentProcess.MainWindowHandle )
            {
                // wait for the window event loop to process incoming events
                CurrentProcess.WaitForInputIdle(100);
            }

            // set last window used
            m_LastWnds = CurrentProcess.MainWindowHandle ;
            return true;
            
            //To avoid thread activation issue end 
        }

        /// <summary>
        /// threaded send mail function.
        /// </summary>
        public void CreateEmailThread()
        {
            // Counts the recipients filled so far; starts at 1 for the To entry and ends as
            // nRecipCount. With Bcc and Cc both set it reaches 3, the size of recips.
            int recipClass = 1;
            string Path = string.Empty;
            try
            {
                // Index 0 is the lowest page after sorting; the document's tags and email fields
                // are read from it.
                LDocumentRenderer penDoc = (LDocumentRenderer)m_slPenDocument.GetByIndex(0);

                ExtendedMapi.MAPILogon(0, "", "", 1, 0, out m_iMapiSession);

                // Get email from document
                LDocument doc = penDoc.Document;
                Email myEmail = new Email(ref doc);

                //define an array of the reciepients we want to add to our message
                ExtendedMapi.MapiRecipDesc[] recips = new ExtendedMapi.MapiRecipDesc[3];

                //define an array of the files we want to attach to our message
                ExtendedMapi.MapiFileDesc[] AttachmentHolder = new ExtendedMapi.MapiFileDesc[m_slPenDocument.Count];

                //Define the structure for our message
                //Define the subject line
                m_MapiMessage.szSubject = penDoc.Document.EditableEmbeddedTags.Subject;
                
                // Add to email
                recips[0].lpEID = null;
                // An empty To becomes "?", so the recipients array always holds a To entry.
                recips[0].szAddress = penDoc.Document.EditableEmbeddedTags.To.Length == 0 ? "?" : penDoc.Document.EditableEmbeddedTags.To;
                recips[0].szName = penDoc.Document.EditableEmbeddedTags.To.Length == 0 ? "?" : penDoc.Document.EditableEmbeddedTags.To;
                recips[0].cbEID = 0;
                recips[0].RecipClass = (int)(ExtendedMapi.MapiRecipClass.MAPI_TO);
                recips[0].Reserved = 0;

                // Add Bcc recipient.
                if ( myEmail.Bcc.Length != 0 )
                {
                    recipClass++;

                    // Bcc is placed before Cc, so with only a Cc it takes slot 1; with both, Bcc
                    // is slot 1 and Cc slot 2.
                    recips[recipClass - 1].lpEID = null;
                    recips[recipClass - 1].szAddress = myEmail.Bcc;
                    recips[recipClass - 1].szName = myEmail.Bcc;
                    recips[recipClass - 1].cbEID = 0;
                    recips[recipClass - 1].RecipClass = (int)(ExtendedMapi.MapiRecipClass.MAPI_BCC);
                    recips[recipClass - 1].Reserved = 0;
                }

                // Add Cc recupient
                if ( myEmail.Cc.Length != 0 )
                {
                    recipClass++;

                    recips[recipClass - 1].lpEID = null;
                    recips[recipClass - 1].szAddress = myEmail.Cc;
                    recips[recipClass - 1].szName = myEmail.Cc;
                    recips[recipClass - 1].cbEID = 0;
                    recips[recipClass - 1].RecipClass = (int)(ExtendedMapi.MapiRecipClass.MAPI_CC);
                    recips[recipClass - 1].Reserved = 0;
                }

                // Obtain the advertisement flag.
                int iSendAdvert = 0;
                LRegManager.GetValue(LRegManager.RegEnum.EMAIL_ADVERTISEMENT, ref iSendAdvert, true );

                if (iSendAdvert != 0)
                {
                    // Three leading newlines leave room above the advertisement for the user's own
                    // text.
                    m_MapiMessage.szNoteText = "\n\n\n" +
                        LResManager.GetString(UIPackage.Application, "EmailAdvertisementLine1") + "\n" +
                        LResManager.GetString(UIPackage.Application, "EmailAdvertisementLine2") + "\n" +
                        LResManager.GetString(UIPackage.Application, "EmailAdvertisementLine3") + "\n" +
                        LResManager.GetString(UIPackage.Application, "EmailAdvertisementLine4");
                }
                else
                {
                    // A blank body is used instead of an empty string when no advertisement is
                    // wanted.
                    m_MapiMessage.szNoteText = "   ";
                }
                int iFileCount = 0;
                for ( int i = 0; i < m_slPenDocument.Count; i++ )
                {
                    try
                    {
                        // A failed image creation is swallowed and Path is null, so that page is
                        // left out of the attachments.
                        Path = LImageHelper.CreateTemporaryImage((LDocumentRenderer)m_slPenDocument.GetByIndex(i) );
                    }
                    catch 
                    {
                        Path = null;
                    }

                    // add image to email attachment.
                    if ( Path != null )
                    {
                        AttachmentHolder[iFileCount].Flags = 0;
                        AttachmentHolder[iFileCount].lpFileType = null;
                        AttachmentHolder[iFileCount].szFileName = System.IO.Path.GetFileName(Path);
                        AttachmentHolder[iFileCount].szPathName = Path;
                        AttachmentHolder[iFileCount].Reserved = 0;
                        iFileCount++;
                    }
                }

                //optional members, these are generally unused
                m_MapiMessage.Flags = 0;

                //Attachments
                m_MapiMessage.nFileCount = iFileCount; // attachment contents size
                m_MapiMessage.lpFiles = AttachmentHolder;

                m_MapiMessage.lpOriginator = null;
                m_MapiMessage.nRecipCount = recipClass;
                m_MapiMessage.lpRecips = recips;
                
                m_MapiMessage.szConversationID = "";
                m_MapiMessage.szDateReceived = "";
                m_MapiMessage.szMessageType = null;
                m_MapiMessage.Reserved = 0;
             
                //Send our message off, cross your fingers
                ExtendedMapi.MAPISendMail(m_iMapiSession, 0, m_MapiMessage,
                    8, 0, m_ThreadStartedEvent);
            }
            catch(Exception e)
            {
                // Any failure is turned into a warning, so CreateMail still returns true.
                new EWARNING (e.Message + ": " + e.StackTrace);
                m_ThreadStartedEvent.Set();
            }
            finally
            {
                // Logoff runs only when logon produced a session, and the field is reset so a
                // later call does not reuse it.
                if ( m_iMapiSession != 0 )
                {
                    ExtendedMapi.MAPILogoff(m_iMapiSession, 0, 1, 0 );
                    m_iMapiSession = 0;
                }

                // Forces collection after the interop call and temporary objects are done.
                GC.Collect();
            }
        }

        protected Thread m_CreateEmailThread;
		public AutoResetEvent m_ThreadStartedEvent;

    }
}
