/*
 * Exposes a set of helpers to COM: JPEG downscaling, Base64 encoding, hashing by algorithm name,
 * creating a class from an assembly file, and dumping a WMI query to a DataSet XML file.
 * ResizeImage, ResizeImageFile and ResizeImageBase64 all pass raw bytes to AjustBitmapSize.
 * HashString's default algorithm works only because the static constructor registers FNV64 with
 * CryptoConfig before any instance exists. CreateInstance either hands off to InstanceManager or
 * loads the assembly into the current domain.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Peltebex.Utilities;
using Peltebex.Utilities.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
namespace Peltebex.Utilities
{
	public interface IXporterHelper
	{
		DataSet GetDataSet(dynamic args);
	}

	/// <summary>
	/// The fixed Guid is the COM identity of this interface; registered clients bind to it.
	/// </summary>
	[ComVisible(true)]
	[Guid("27454541-F683-4e35-AB16-0390F3227895")]
	public interface IXporterTools
	{
		byte[] ResizeImageFile(string imageFileName, int maxWidth, int maxHeight);
		string ResizeImageBase64(string base64Jpg, int maxWidth, int maxHeight);
		string FileToBase64(string fileName);
		string StringToBase64(string input);
		string BytesToBase64(byte[] input);
		string HashString(string input, string hashAlg = null);
		/// <summary>
		/// Marshalled as IDispatch so late-bound COM callers can invoke members of the created
		/// object.
		/// </summary>
		[return: MarshalAs(UnmanagedType.IDispatch)]
		object CreateInstance(string className, string assemblyFileName, bool newAppDomain = true);
		void UnloadAllInstances();
		string WmiSelect(string queryOrClassName);
	}

	/// <summary>
	/// ClassInterfaceType.None exposes only IXporterTools to COM, so public members outside it,
	/// such as ResizeImage, are reachable from .NET only.
	/// </summary>
	[Guid("B7B54431-1E4E-4074-BD9E-C6AAE788370D")]
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	public class XporterTools : IXporterTools
	{
		public XporterTools()
		{
			Logger.Log("Create XporterTools");
			_toDispose.Push(new object());
			_appDomains.Push(null);
			GC.Collect();
		}
		static XporterTools()
		{
			Logger.Log("XporterTools Created");
			// Makes "FNV64" and "FNV64Managed" resolvable through HashAlgorithm.Create.
			System.Security.Cryptography.CryptoConfig.AddAlgorithm(typeof(Peltebex.Utilities.Security.FNV64Managed), "FNV64", "FNV64Managed");
		}

		Stack<AppDomain> _appDomains = new Stack<AppDomain>();
		Stack<Object> _toDispose = new Stack<Object>();

		class AppDomainInfo
		{
			AppDomain fAppDom;
			public AppDomainInfo(AppDomain appDom)
			{
				fAppDom = appDom;
			}
			public AppDomain AppDomain { get { return fAppDom; } }
		}

		byte[] AjustBitmapSize(byte[] imageBytes, int maxWidth, int maxHeight)
		{
			MemoryStream ms = null, newMs = null;
			Image img = null;
			Bitmap bmp = null;
			Graphics g = null;
			try
			{
				ms = new MemoryStream(imageBytes);
				img = Image.FromStream(ms);
				newMs = new MemoryStream();
				// Images that already fit keep their size but are still re-encoded as JPEG. Larger
				// ones scale by the smaller ratio to keep the aspect ratio, truncating: 4000x3000
				// into 800x800 gives scale min(0.2, 0.267) = 0.2, so 800x600. Images are never
				// enlarged.
				newMs.SetLength(0);
				// Max Image size
				if (img.Width <= maxWidth && img.Height <= maxHeight)
				{
					maxWidth = img.Width;
					maxHeight = img.Height;
				}
				else
				{
					double scale = Math.Min((double)maxWidth / img.Width,
							   (double)maxHeight / img.Height);
					maxWidth = (int)(img.Width * scale);
					maxHeight = (int)(img.Height * scale);
				}

				bmp = new Bitmap(maxWidth, maxHeight);
				g = Graphics.FromImage(bmp);
				g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
				g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
				g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
				var destRec = new Rectangle(0, 0, maxWidth, maxHeight);
				g.DrawImage(img, destRec);
				bmp.Save(newMs, System.Drawing.Imaging.ImageFormat.Jpeg);
				return newMs.ToArray();
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				// Graphics goes before its bitmap, and the decoded image before its source stream,
				// because GDI+ needs the stream open for the image's whole lifetime.
				g?.Dispose();
				bmp?.Dispose();
				newMs?.Dispose();
				img?.Dispose();
				ms?.Dispose();
			}
		}

		public byte[] ResizeImage(ref dynamic image, int maxWidth, int maxHeight)
		{
			Logger.Log("ResizeImage({0}, {1}, {2})", new object[] { typeof(Image), maxWidth, maxHeight }, 1);
			try
			{
				// Fails at run time unless the dynamic value actually holds a byte array; the
				// error is logged and rethrown.
				byte[] imageBytes = (byte[])image;
				return AjustBitmapSize(imageBytes, maxWidth, maxHeight);
			}
			catch (Exception exc)
			{
				Logger.Log(exc.ToString());
				throw;
			}
			finally
			{
				Logger.Log("Exited ResizeImage", -1);
			}
		}

		public byte[] ResizeImageFile(string imageFileName, int maxWidth, int maxHeight)
		{
			var imageBytes = File.ReadAllBytes(imageFileName);
			return AjustBitmapSize(imageBytes, maxWidth, maxHeight);
		}

		public string ResizeImageBase64(string base64Jpg, int maxWidth, int maxHeight)
		{
			// Throws FormatException on text that is not valid Base64.
			var imageBytes = Convert.FromBase64String(base64Jpg);
			var outBytes = AjustBitmapSize(imageBytes, maxWidth, maxHeight);
			return Convert.ToBase64String(outBytes);
		}

		public string FileToBase64(string fileName)
		{
			var fileBytes = File.ReadAllBytes(fileName);
			return Convert.ToBase64String(fileBytes);
		}

		public string StringToBase64(string input)
		{
			// Null and empty both give an empty string; other text is UTF-8 encoded first, so "A"
			// becomes "QQ==".
			return string.IsNullOrEmpty(input) ? string.Empty :
				Convert.ToBase64String(Encoding.UTF8.GetBytes(input));
		}

		public string BytesToBase64(byte[] input)
		{
			return input == null ? string.Empty : Convert.ToBase64String(input);
		}

		public string HashString( string input, string hashAlg = null )
		{
			// Empty input returns an empty string, not the hash of zero bytes.
			if (string.IsNullOrEmpty(input)) return string.Empty;
			if (string.IsNullOrWhiteSpace(hashAlg)) hashAlg = "fnv64";
			using( var hash = HashAlgorithm.Create(hashAlg))
			{
				// HashAlgorithm.Create returns null for names CryptoConfig does not know.
				if (hash == null) throw new Exception("Invalid HashAlg - " + hashAlg);
				var hashValue = hash.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input));
				return Convert.ToBase64String(hashValue);
			}
		}

		public object CreateInstance(string className, string assemblyFileName, bool newAppDomain)
		{
			if (newAppDomain) return InstanceManager.CreateInstance(className, assemblyFileName);
			// The resolver loads assemblyFileName whatever name is requested; the type lookup
			// throws on failure and ignores case. The type needs a public parameterless
			// constructor.
			Type helperType = Type.GetType(className + ", " + Path.GetFileNameWithoutExtension(assemblyFileName),
			(aname) => Assembly.LoadFrom(assemblyFileName), null, true, true );
			return helperType.GetConstructor(System.Type.EmptyTypes).Invoke(null);
		}

		public void UnloadAllInstances()
		{
			InstanceManager.UnloadAllInstances();
		}

		public string WmiSelect(string queryOrClassName)
		{
			// SelectQuery accepts either a bare class name or a full WQL SELECT.
			var query = new SelectQuery(queryOrClassName);

			using (var wmiSearcher = new ManagementObjectSearcher(query))
			{
				// The result is taken before the searcher's query is replaced below, so it holds
				// rows of the caller's query.
				var managementObjects = wmiSearcher.Get() ;
				var dt = new DataTable(query.ClassName);
				string[] propertyNames;
				// No listed properties means SELECT * or a bare class name, so the column names
				// come from the class definition in meta_class. The class name is escaped for the
				// quoted WQL literal.
				if (query.SelectedProperties.Count == 0)
				{
					var className = (query.ClassName ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"");
					wmiSearcher.Query = new SelectQuery(string.Format("SELECT * FROM meta_class WHERE __Class = \"{0}\"", className));
					var classObjects = wmiSearcher.Get();
					if (classObjects.Count == 0) throw new Exception(string.Format("WMI Class ({0}) not found", query.ClassName));
					propertyNames = classObjects.Cast<ManagementObject>().First().Properties.Cast<PropertyData>().Select(n=>n.Name).ToArray();
				}
				else
					propertyNames = query.SelectedProperties.Cast<string>().ToArray();
				dt.Columns.AddRange( propertyNames.Select(n => new DataColumn(n)).ToArray() );
				if (managementObjects != null)
					foreach (ManagementObject obj in managementObjects)
						dt.Rows.Add( propertyNames.Select(n => obj[n]).ToArray() );
				var ds = new DataSet();
				ds.Tables.Add( dt );
				// The caller gets the path of a temp file holding the schema and rows, and owns
				// that file.
				var tmpName = System.IO.Path.GetTempFileName();
				ds.WriteXml(tmpName, XmlWriteMode.WriteSchema);
				return tmpName;
			}
		}

		void Dispose()
		{
			try
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}
			catch (Exception) { }
		}

		void Dispose(bool disposing)
		{
			try
			{
			}
			catch (Exception) { }
		}

	}

	public static class Logger
	{
		public static void Log(string message, int indent = 0)
		{
		}
		/// <summary>
		/// Formatting runs before forwarding, so a format string that needs more arguments than
		/// supplied throws here.
		/// </summary>
		public static void Log(string format, object[] args, int indent = 0)
		{
			Log(string.Format(format, args), indent);
		}
	}
}
