using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Calbelia.Pen.ApplicationHandlers.MAPIHandler
{
	/// <summary>
	/// The mail client's Simple MAPI, in MAPI32.DLL
	/// </summary>
	public class ExtendedMapi
	{
		public struct MapiRecipDesc
		{
			public int Reserved;
			public int RecipClass;
			public string szName;
			public string szAddress;
			public int cbEID;
			public byte[] lpEID;
		}

		public struct MapiFileDesc
		{
			public int Reserved;
			public int Flags;
			public int Position;
			public string szPathName;
			public string szFileName;
			public byte[] lpFileType;
		}

		public struct MapiMessage
		{
			public int Reserved;
			public string szSubject;
			public string szNoteText;
			public string szMessageType;
			public string szDateReceived;
			public string szConversationID;
			public int Flags;
			public MapiRecipDesc[] lpOriginator;
			public int nRecipCount;
			public MapiRecipDesc[] lpRecips;
			public int nFileCount;
			public MapiFileDesc[] lpFiles;
		}

		public enum MapiRecipClass
		{
			MAPI_ORIG = 0,
			MAPI_TO = 1,
			MAPI_CC = 2,
			MAPI_BCC = 3
		}

		[DllImport("MAPI32.DLL", EntryPoint = "MAPILogon")]
		private static extern int NativeLogon(IntPtr aUIParam, string aProfileName, string aPassword, int aFlags, int aReserved, out IntPtr aSession);

		[DllImport("MAPI32.DLL", EntryPoint = "MAPISendMail")]
		private static extern int NativeSendMail(IntPtr aSession, IntPtr aUIParam, IntPtr aMessage, int aFlags, int aReserved);

		[DllImport("MAPI32.DLL", EntryPoint = "MAPILogoff")]
		private static extern int NativeLogoff(IntPtr aSession, IntPtr aUIParam, int aFlags, int aReserved);

		public static int MAPILogon(int aUIParam, string aProfileName, string aPassword, int aFlags, int aReserved, out int aSession)
		{
			IntPtr session;
			int result = NativeLogon((IntPtr)aUIParam, aProfileName, aPassword, aFlags, aReserved, out session);
			aSession = (int)session;
			return result;
		}

		/// <summary>
		/// Sends the message, setting aStarted just before the mail client takes it; with the
		/// dialog flag the call returns only when the mail window is closed
		/// </summary>
		public static int MAPISendMail(int aSession, int aUIParam, MapiMessage aMessage, int aFlags, int aReserved, AutoResetEvent aStarted)
		{
			ArrayList copies = new ArrayList();
			try
			{
				IntPtr message = Copy(copies, new object[] { aMessage.Reserved, aMessage.szSubject, aMessage.szNoteText,
					aMessage.szMessageType, aMessage.szDateReceived, aMessage.szConversationID, aMessage.Flags,
					Copy(copies, Recips(aMessage.lpOriginator)), aMessage.nRecipCount, Copy(copies, Recips(aMessage.lpRecips)),
					aMessage.nFileCount, Copy(copies, aMessage.lpFiles == null ? null : Array.ConvertAll(aMessage.lpFiles,
						f => new object[] { f.Reserved, f.Flags, f.Position, f.szPathName, f.szFileName, f.lpFileType })) });
				aStarted.Set();
				return NativeSendMail((IntPtr)aSession, (IntPtr)aUIParam, message, aFlags, aReserved);
			}
			finally
			{
				foreach (IntPtr copy in copies)
					Marshal.FreeHGlobal(copy);
			}
		}

		public static int MAPILogoff(int aSession, int aUIParam, int aFlags, int aReserved)
		{
			return NativeLogoff((IntPtr)aSession, (IntPtr)aUIParam, aFlags, aReserved);
		}

		private static object[][] Recips(MapiRecipDesc[] aRecips)
		{
			return aRecips == null ? null : Array.ConvertAll(aRecips,
				r => new object[] { r.Reserved, r.RecipClass, r.szName, r.szAddress, r.cbEID, r.lpEID });
		}

		/// <summary>
		/// Copies structs, given as their fields in order, into one native block
		/// </summary>
		/// <returns>the block, or zero where there are no structs</returns>
		private static IntPtr Copy(ArrayList aCopies, params object[][] aStructs)
		{
			if (aStructs == null || aStructs.Length == 0)
				return IntPtr.Zero;
			int size = Place(aStructs[0], IntPtr.Zero, aCopies);
			IntPtr block = Alloc(aCopies, size * aStructs.Length);
			for (int i = 0; i < aStructs.Length; i++)
				Place(aStructs[i], block + i * size, aCopies);
			return block;
		}

		/// <summary>
		/// Lays out one struct's fields in order at their natural alignment: an int in 4 bytes,
		/// anything else as a pointer, strings and byte arrays copied to native memory. Writes
		/// them at aAt unless it is zero.
		/// </summary>
		/// <returns>the struct's size</returns>
		private static int Place(object[] aFields, IntPtr aAt, ArrayList aCopies)
		{
			int offset = 0;
			foreach (object field in aFields)
			{
				if (field is int)
				{
					if (aAt != IntPtr.Zero)
						Marshal.WriteInt32(aAt, offset, (int)field);
					offset += 4;
					continue;
				}
				offset = Align(offset);
				if (aAt != IntPtr.Zero)
					Marshal.WriteIntPtr(aAt, offset, field is IntPtr ? (IntPtr)field : Bytes(aCopies, field));
				offset += IntPtr.Size;
			}
			return Align(offset);
		}

		private static IntPtr Bytes(ArrayList aCopies, object aField)
		{
			if (aField == null)
				return IntPtr.Zero;
			byte[] bytes = aField as byte[] ?? Encoding.Default.GetBytes(aField + "\0");
			IntPtr block = Alloc(aCopies, bytes.Length);
			Marshal.Copy(bytes, 0, block, bytes.Length);
			return block;
		}

		private static IntPtr Alloc(ArrayList aCopies, int aSize)
		{
			IntPtr block = Marshal.AllocHGlobal(aSize);
			aCopies.Add(block);
			return block;
		}

		private static int Align(int aOffset)
		{
			return (aOffset + IntPtr.Size - 1) / IntPtr.Size * IntPtr.Size;
		}
	}
}
