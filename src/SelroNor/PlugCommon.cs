/*
 * Provides a static file logger and helpers that compare byte arrays. Init stores the info and
 * debug file paths and moves any file over 2,000,000 bytes aside to a ".old" copy. Info and Dbg
 * then append timestamped lines to those shared static paths and echo them to the debugger output.
 * Init should run first, since both paths start out null.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;

namespace SelroNor
{
    //------------------------------------------
    public class SoftPlugLogger
    {
		private static string	InfoFile;
		private static string	DebugFile;
        /// <summary>
        /// Dbg only tests whether this is above zero; it does not test the DebugFields bits.
        /// </summary>
        public static int       DebugLevel;

        static SoftPlugLogger ()
        {
            DebugLevel = 0;
        }

        #region public structures
        /// <summary>
        /// The values are powers of two, so they can be combined as bit flags.
        /// </summary>
        public struct DebugFields {
            public static readonly int    NO = 0;
            public static readonly int    XML = 1;
            public static readonly int    PACKET_RX = 2;
            public static readonly int    PACKET_TX = 4;
        }
        #endregion

        #region Initialization
        public static void Init (string _fileInfo, string _fileDebug)
		{
            InfoFile = _fileInfo;
            DebugFile = _fileDebug;

            Debug.WriteLine ("SoftPlugLogger init info=" + InfoFile + " debug=" + DebugFile);

            try {
                if (File.Exists(InfoFile)) {
                    // Only one older copy is kept. An existing ".old" file is deleted first
                    // because File.Move throws when the destination exists.
                    if (new FileInfo(InfoFile).Length > 2000000) {
                        Debug.WriteLine("SoftPlugLogger rename file=" + InfoFile);
                        String  oldfile = InfoFile + ".old";
                        if (File.Exists(oldfile)) File.Delete(oldfile);
                        File.Move(InfoFile, oldfile);
                    }
                }
                if (File.Exists(DebugFile)) {
                    if (new FileInfo (DebugFile).Length > 2000000) {
                        Debug.WriteLine("SoftPlugLogger rename file=" + DebugFile);
                        String oldfile = DebugFile + ".old";
                        if (File.Exists(oldfile)) File.Delete (oldfile);
                        File.Move (DebugFile, oldfile);
                    }
                }
            } catch (Exception e) {
                // Failures are only reported to the debugger, and the paths stay set. If the info
                // rotation throws, the debug file check is skipped.
                Debug.WriteLine ("SoftPlugLogger.init trap=" + e.Message);
            }
        }

        /// <summary>
        /// Returns the path exactly as Init stored it, or null before Init has run.
        /// </summary>
        public static string GetInfoFile
        {
            get {
                return InfoFile;
            }
        }

        public static string GetDebugFile
        {
            get {
                return DebugFile;
            }
        }

        #endregion
        #region logger functions
        //---------------------------------------------------------------------------
        public static void   Info (string _str, Exception _e)
		{
			try {
				// Writes a multi-line entry with the source, message, target method and stack
				// trace. A null _e throws while this string is being built, so nothing reaches the
				// file.
				File.AppendAllText (InfoFile, DateTime.Now.ToLocalTime() + 
					" : Exception src=" + _e.Source +
					"\n str=" + _str +
					"\n msg=" + _e.Message +
					"\n method=" + _e.TargetSite +
					"\n stack=" + _e.StackTrace +
					"\n");
				Debug.WriteLine ("INFO:" + _str + " : Exception src=" + _e.Source + " msg=" + _e.Message);
			} catch (Exception e) {
				// Write errors, such as a locked file, a missing directory or a null path, are
				// caught here and do not reach the caller.
				Debug.WriteLine ("Log impossible dans " + InfoFile + " : " + _str + " source="+e.Source +" message=" + e.Message);
			}
		}
        //---------------------------------------------------------------------------
        public static void   Info (string _str)
		{
			try {
				// Each call opens, appends to and closes the file, adding one line with a local
				// timestamp.
				File.AppendAllText (InfoFile, DateTime.Now.ToLocalTime() + " : " + _str + "\n");
				Debug.WriteLine ("INFO:" + _str);
			} catch (Exception e) {
				Debug.WriteLine ("Log impossible dans " + InfoFile + " : " + _str + " source=" + e.Source + " message=" + e.Message);
			}
		}
        //---------------------------------------------------------------------------
        public static void Dbg(string _str)
        {
            // When DebugLevel is zero or negative, nothing is written, not even to the debugger
            // output.
            if (DebugLevel > 0) {
                try {
                    File.AppendAllText(DebugFile, DateTime.Now.ToLocalTime() + " : " + _str + "\n");
                    Debug.WriteLine("DEBG:" + _str);
                } catch (Exception e) {
                    Debug.WriteLine("Log impossible dans " + DebugFile + " : " + _str + " source=" + e.Source + " message=" + e.Message);
                }
            }
        }
        #endregion
    }	
	//---------------------------------------------------------------------------
	// compare set of bytes
	//---------------------------------------------------------------------------
	public class SoftPlugComp {
		public SoftPlugComp()
		{
		}
		/// <summary>
		/// Returns false on a length mismatch, and two empty arrays compare equal.
		/// </summary>
		static public bool	CompareBytes (byte[] _b1, byte[] _b2) 
		{
			if (_b1.Length != _b2.Length) return false;
			for (int i = 0; i < _b1.Length; i ++)
				if (_b1[i] != _b2[i]) return false;

			return true;
		}
		static public bool	CompareBytes (byte[] _b1, int _o1, byte[] _b2, int _o2, int _len) 
		{
			// Returns false instead of throwing when a window runs past an array's end. For
			// example, length 10, offset 8 and _len 4 give 12 > 10, so the result is false. A _len
			// of 0 returns true.
			if ((_o1 + _len) > _b1.Length || (_o2 + _len) > _b2.Length) return false;
			
			for (int i = 0; i < _len; i ++)
				if (_b1[_o1+i] != _b2[_o2+i]) return false;
			
			return true;
		}
	}
}
