/*
 * Wraps the native clamav library through P/Invoke. A ClamAv instance loads and builds a signature
 * database once, and ScanFile then checks single files against it using the Limits and Options
 * fields. Every native result code passes through ThrowException, which returns the two non-error
 * codes (clean and virus) and turns every other code into a ClamAvException subclass with a fixed
 * message. The native database handle is released by Dispose, or by the finalizer if Dispose was
 * never called, so callers should dispose each instance once scanning is done.
 */
using System;
using System.Runtime.InteropServices;

namespace ClamAv {

	//
	// Used to limit the scope of files scanned
	//
	/// <summary>
	/// Sequential layout so the fields line up with the native limits struct passed by ref to
	/// cl_scanfile.
	/// </summary>
	[StructLayout (LayoutKind.Sequential)] public struct ClamAvLimits {
		public uint MaximumRecursionLevel;
		public uint MaximumFiles;
		public uint MaximumRatio;
		/// <summary>
		/// ArchiveMemoryLimit is a ushort, unlike the fields around it; changing any field's type
		/// or order changes the layout the native side reads through the ref argument.
		/// </summary>
		public ushort ArchiveMemoryLimit;
		public ulong MaximumFileSize;
	};

	//
	// Option constants for cl_scanfile()
	//
	/// <summary>
	/// Bit flags; combine with |. ScanRaw is zero and adds nothing.
	/// </summary>
	public enum ScanOptions : uint {
		ScanRaw = 0x00000,
		ScanArchive = 0x00001,
		ScanMail = 0x00002,
		ScanDisableRar = 0x00004,
		ScanOle2 = 0x00008,
		ScanBlockEncrypted = 0x00010,
		ScanHtml = 0x00020,
		ScanPe = 0x00040,
		ScanBlockBroken = 0x00080,
		ScanMailUrl = 0x00100,
		ScanBlockMax = 0x00200
	}

	public class ClamAv : IDisposable {
		//
		// Infected with viruses and malware?
		//
		const int CL_CLEAN = 0;
		/// <summary>
		/// Only 0 and 1 count as non-errors in ThrowException; any other value, whether listed here
		/// or not, raises an exception.
		/// </summary>
		const int CL_VIRUS = 1;

		//
		// Possible scanning errors
		//
		const int CL_EMAXREC		= 10;
		const int CL_EMAXSIZE		= 11;
		const int CL_EMAXFILES		= 12;

		//
		// Archive format handler errors
		//
		const int CL_ERAR		= 100;
		const int CL_EZIP		= 101;
		const int CL_EMALFZIP		= 102;
		const int CL_EGZIP		= 103;
		const int CL_EBZIP		= 104;
		const int CL_EOLE2		= 105;
		const int CL_EMSCOMP		= 106;
		const int CL_EMSCAB		= 107;
		const int CL_EACCES		= 200;

		//
		// Argument error
		//
		const int CL_ENULLARG		= 300;

		//
		// Database and other errors
		//
		const int CL_ETMPFILE		= -1;
		const int CL_EFSYNC		= -2;
		const int CL_EMEM		= -3;
		const int CL_EOPEN		= -4;
		const int CL_EMALFDB		= -5;
		const int CL_EPATSHORT		= -6;
		const int CL_ETMPDIR		= -7;
		const int CL_ECVD		= -8;
		const int CL_ECVDEXTR		= -9;
		const int CL_EMD5		= -10;
		const int CL_EDSIG		= -11;
		const int CL_EIO		= -12;
		const int CL_EFORMAT		= -13;

		//
		// Library imports
		//
		const string Library = "clamav";
		
		/// <summary>
		/// virname and scanned are passed by reference for the library to fill, and only virname is
		/// read afterwards; root is the handle built in the constructor.
		/// </summary>
		[DllImport (Library)] static extern int cl_scanfile (string filename, ref IntPtr virname, ref ulong scanned, IntPtr root, ref ClamAvLimits limits, uint options);
		[DllImport(Library)] static extern int cl_retflevel();
		[DllImport(Library)] static extern IntPtr cl_retver();
		[DllImport(Library)] static extern int cl_loaddb (string filename, ref IntPtr root, ref uint signo);
		[DllImport(Library)] static extern int cl_loaddbdir (string dirname, ref IntPtr root, ref uint signo);
		/// <summary>
		/// String results come back as IntPtr and are turned into managed strings with
		/// Marshal.PtrToStringAnsi at the call site.
		/// </summary>
		[DllImport(Library)] static extern IntPtr cl_retdbdir();
		[DllImport(Library)] static extern void cl_debug();
		[DllImport(Library)] static extern void cl_settempdir (string dir, Int16 leavetemps);
		[DllImport(Library)] static extern int cl_build (IntPtr root);
		[DllImport(Library)] static extern void cl_free (IntPtr root);
		[DllImport(Library)] static extern IntPtr cl_strerror (int clerror);

		//
		// Variables
		//
		private IntPtr Root;
		/// <summary>
		/// Number of signatures loaded, as reported through the ref argument of cl_loaddbdir.
		/// </summary>
		public uint SignatureCount;
		/// <summary>
		/// Public and passed by reference on each scan, so a caller's change applies to the next
		/// ScanFile call.
		/// </summary>
		public ClamAvLimits Limits;
		/// <summary>
		/// Cast to uint and passed on each scan, so a caller's change takes effect on the next
		/// ScanFile call.
		/// </summary>
		public ScanOptions Options;
		
		/// <summary>
		/// If loading or building returns an error code, the matching exception is thrown before
		/// Limits and Options are assigned.
		/// </summary>
		public ClamAv (string DatabaseDirectory) {
			Root = IntPtr.Zero;
			SignatureCount = 0;

			// The load must come before cl_build, which works on the handle the load fills in;
			// Root and SignatureCount start at zero so the library supplies both.
			ThrowException (cl_loaddbdir (DatabaseDirectory, ref Root, ref SignatureCount));
			ThrowException (cl_build (Root));
			
			// Some random values that I felt like were safe
			Limits.MaximumRecursionLevel = 5;
			Limits.MaximumFiles = 1000;
			Limits.MaximumRatio = 200;
			Limits.ArchiveMemoryLimit = 0;
			Limits.MaximumFileSize = 10485760; // 10MB

			// The bit union is 0x01 | 0x02 | 0x08 | 0x20 | 0x40 = 0x6B; ScanDisableRar, both block
			// flags and ScanMailUrl are left out.
			Options = ScanOptions.ScanArchive | ScanOptions.ScanMail | ScanOptions.ScanOle2 | ScanOptions.ScanHtml | ScanOptions.ScanPe;
		}

		/// <summary>
		/// Chains to the main constructor with the database directory the library reports,
		/// converted from the returned pointer with PtrToStringAnsi.
		/// </summary>
		public ClamAv() : this(Marshal.PtrToStringAnsi(cl_retdbdir()))
		{
		}
		
		/// <summary>
		/// Asks the library on each call, so it reports the library's directory even when the other
		/// constructor was given a different one.
		/// </summary>
		public string DatabaseDirectory () {
			return Marshal.PtrToStringAnsi (cl_retdbdir());
		}

		//
		// Wrapper function for the native cl_scanfile() function in libclamav
		//
		public bool ScanFile (string Path, out string VirusName) {
			IntPtr VirusNamePtr = IntPtr.Zero;
			int Code;
			ulong Scanned = 0;

			Code = ThrowException (cl_scanfile (Path, ref VirusNamePtr, ref Scanned, Root, ref Limits, (uint)Options));
			// If the pointer is still IntPtr.Zero, PtrToStringAnsi yields null, so VirusName is
			// then null.
			VirusName = Marshal.PtrToStringAnsi (VirusNamePtr);

			switch (Code) {
				case CL_VIRUS: return true;
				default: break;
			}

			return false;
		}
		
		/// <summary>
		/// Acts as a filter: it returns the code for 0 and 1 and throws for everything else. For
		/// example, a result of 11 throws SizeLimitException, and an unlisted code such as 400
		/// reaches the default case and throws UnknownException.
		/// </summary>
		private int ThrowException (int ResultCode) {
			switch (ResultCode) {
				case CL_CLEAN: 
					return ResultCode;
				case CL_VIRUS: 
					return ResultCode;
				case CL_EMAXREC: 
					throw new RecursionLevelLimitException();
				case CL_EMAXSIZE:
					throw new SizeLimitException();
				case CL_EMAXFILES:
					throw new FilesLimitException();
				case CL_ERAR:
					throw new RarHandlerException();
				case CL_EZIP:
					throw new ZipHandlerException();
				case CL_EMALFZIP:
					throw new MalformedZipException();
				case CL_EGZIP:
					throw new GzipHandlerException();
				case CL_EBZIP:
					throw new Bzip2HandlerException();
				case CL_EOLE2:
					throw new Ole2HandlerException();
				case CL_EMSCOMP:
					throw new CompressHandlerException();
				case CL_EMSCAB:
					throw new CabHandlerException();
				case CL_EACCES:
					throw new AccessDeniedException();
				case CL_ENULLARG:
					throw new NullArgumentException();
				case CL_ETMPFILE: 
					throw new TmpfileException();
				case CL_EFSYNC:
					throw new FsyncException();
				case CL_EMEM:
					throw new MemoryAllocationException();
				case CL_EOPEN:
					throw new FileOpenException();
				case CL_EMALFDB:
					throw new MalformedDatabaseException();
				case CL_EPATSHORT:
					throw new PatternTooShortException();
				case CL_ETMPDIR:
					throw new MkdirException();
				case CL_ECVD:
					throw new BrokenCvdException();
				case CL_ECVDEXTR:
					throw new CvdExtractionException();
				case CL_EMD5:
					throw new Md5VerificationException();
				case CL_EDSIG:
					throw new DigitalSignatureVerificationException();
				case CL_EIO:
					throw new GeneralIoException();
				case CL_EFORMAT:
					throw new BadFormatException();
				default: 
					throw new UnknownException();
			}
		}
		
		private void Free () {
			cl_free (Root);
		}

		/// <summary>
		/// Frees the handle now and suppresses the finalizer, so collection of this object does not
		/// call cl_free on the handle a second time.
		/// </summary>
		public void Dispose () {
			Free();
			GC.SuppressFinalize (this);
		}

		/// <summary>
		/// Runs only when Dispose was not called, releasing the native handle during garbage
		/// collection.
		/// </summary>
		~ClamAv() {
			Free();
		}
	}

	//
	// Some more exceptions
	//
	public class ClamAvException : Exception {
		/// <summary>
		/// Each subclass below passes its own fixed text through here, and ScanThread logs that
		/// Message for each failing file; catching this base type covers all of them.
		/// </summary>
		public ClamAvException (String msg) : base (msg) {}
	}

	public class RecursionLevelLimitException : ClamAvException {
		public RecursionLevelLimitException() : base ("Recursion Level Limit Exceeded") {}
	}

	public class SizeLimitException : ClamAvException {
		public SizeLimitException() : base ("Size Limit Exceeded") {}
	}

	public class FilesLimitException : ClamAvException {
		public FilesLimitException() : base ("Files Limit Exceeded") {}
	}
	
	public class RarHandlerException : ClamAvException {
		public RarHandlerException() : base ("RAR Handler Error") {}
	}

	public class ZipHandlerException : ClamAvException {
		public ZipHandlerException() : base ("ZIP Handler Error") {}
	}

	public class MalformedZipException : ClamAvException {
		public MalformedZipException() : base ("Malformed ZIP") {}
	}

	public class GzipHandlerException : ClamAvException {
		public GzipHandlerException() : base ("GZIP Handler Error") {}
	}

	public class Bzip2HandlerException : ClamAvException {
		public Bzip2HandlerException() : base ("BZIP2 Handler Error") {}
	}

	public class Ole2HandlerException : ClamAvException {
		public Ole2HandlerException() : base ("OLE2 Handler Error") {}
	}

	public class CompressHandlerException : ClamAvException {
		public CompressHandlerException() : base ("COMPRESS.EXE Handler Error") {}
	}

	public class CabHandlerException : ClamAvException {
		public CabHandlerException() : base ("CAB Handler Error") {}
	}

	public class AccessDeniedException : ClamAvException {
		public AccessDeniedException() : base ("Access Denied") {}
	}

	public class NullArgumentException : ClamAvException {
		public NullArgumentException() : base ("Null Argument Error") {}
	}

	public class TmpfileException : ClamAvException {
		public TmpfileException() : base ("tmpfile() Failed") {}
	}

	public class FsyncException : ClamAvException {
		public FsyncException() : base ("fsync() Failed") {}
	}

	public class MemoryAllocationException : ClamAvException {
		public MemoryAllocationException() : base ("Memory Allocation Error") {}
	}

	public class FileOpenException : ClamAvException {
		public FileOpenException() : base ("File Open Error") {}
	}

	public class MalformedDatabaseException : ClamAvException {
		public MalformedDatabaseException() : base ("Malformed Database ") {}
	}

	public class PatternTooShortException : ClamAvException {
		public PatternTooShortException() : base ("Pattern Too Short") {}
	}

	public class MkdirException : ClamAvException {
		public MkdirException() : base ("mkdir() Failed") {}
	}

	public class BrokenCvdException : ClamAvException {
		public BrokenCvdException() : base ("Not A CVD File (Or Broken)") {}
	}

	public class CvdExtractionException : ClamAvException {
		public CvdExtractionException() : base ("CVD Extraction Failure") {}
	}

	public class Md5VerificationException : ClamAvException {
		public Md5VerificationException() : base ("MD5 Verification Error") {}
	}

	public class DigitalSignatureVerificationException : ClamAvException {
		public DigitalSignatureVerificationException() : base ("Digital Signature Verification Error") {}
	}

	public class GeneralIoException : ClamAvException {
		public GeneralIoException() : base ("General I/O Error") {}
	}

	public class BadFormatException : ClamAvException {
		public BadFormatException() : base ("Bad Format Or Broken File") {}
	}

	public class UnknownException : ClamAvException {
		/// <summary>
		/// Thrown for any result code that ThrowException has no case for.
		/// </summary>
		public UnknownException() : base ("Unknown Error") {}
	}
}
