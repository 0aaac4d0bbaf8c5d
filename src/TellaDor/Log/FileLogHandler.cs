/*
 * Extends MyLogHandler to also write each log call to a timestamped .tmplog file under the
 * application data logs folder, opening the file on the first call. Close flushes and closes the
 * file, then moves it to Temp, replacing simuplatform in its name with HWID and using the smklog
 * extension. Dispose only closes the stream and leaves the file in place.
 */
using System;
using System.IO;
using UnityEngine;
using VehicleDynamics.Diagnostics;

namespace TellaDor.Log
{
	public class FileLogHandler : MyLogHandler, IDisposable
	{
		private FileStream fileStream;
		private StreamWriter streamWriter;
		public string HWID { get; set; }

		private string filename;
		private string _logpath;

		public FileLogHandler() : base()
		{
		}

		public void Dispose()
		{
			if (this.fileStream != null)
			{
				this.fileStream.Close();
			}

			this.streamWriter = null;
			this.fileStream = null;
		}

		public override void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args)
		{
			if (this.streamWriter == null)
			{
				this.Open();
			}

			// The call goes to Unity's previous handler first, then the same message is written to
			// the file.
			base.LogFormat(logType, context, format, args);

			if (logType == LogType.Exception || logType == LogType.Error)
			{
				// Errors and exceptions get a separator line first, so they stand out when
				// scanning the file.
				this.streamWriter.WriteLine(string.Format("{0}**************** {1}", Environment.NewLine, logType.ToString()));
			}

			// Tagged calls carry exactly two arguments, tag then message; otherwise the format is
			// written with its arguments.
			if (HasTag(args))
			{
				this.streamWriter.WriteLine(string.Format("[{0:yyyy/MM/dd HH:mm:ss}] [{1}] [{2}] {3}", DateTime.Now, logType, args[0], args[1]));
			}
			else
			{
				// string.Format throws FormatException if the format refers to more arguments than
				// were passed.
				this.streamWriter.WriteLine(string.Format("[{0:yyyy/MM/dd HH:mm:ss}] [{1}] {2}", DateTime.Now, logType, string.Format(format, args)));
			}
			
			// Flushing after each line keeps the file complete up to the last call if the process
			// ends abruptly.
			this.streamWriter.Flush();
		}

		private void Open()
		{
			// The name has one-second resolution; reopening within the same second reuses it, and
			// FileMode.Create truncates that file.
			filename = string.Format("simuplatform_{0:yyyyMMddHHmmss}", DateTime.Now);

			_logpath = TempLogPath();

			if (!Directory.Exists(_logpath))
			{
				Directory.CreateDirectory(_logpath);
			}

			var path = _logpath + "/" + StringUtils.AddExtension(filename, "tmplog");

			this.fileStream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);
			this.streamWriter = new StreamWriter(fileStream);
		}

		public void Close()
		{
			string logDir = TempLogPath();
			// Open must have run so filename is set; a null HWID makes Replace remove the prefix
			// rather than throw.
			string newFileName = filename.Replace("simuplatform", HWID);
			string originPath = logDir + "/" + StringUtils.AddExtension(filename, "tmplog");
			// Temp is a relative path, so it resolves against the process's current directory;
			// File.Move throws if it is missing or the target exists.
			string destPath = "Temp/" + StringUtils.AddExtension(newFileName, "smklog");

			Debug.Log(string.Format("Moving [{0}] to [{1}]", originPath, destPath));

			if (this.fileStream != null)
			{
				this.fileStream.Flush();
				this.fileStream.Close();
			}

			this.streamWriter = null;
			this.fileStream = null;

			File.Move(originPath, destPath);
		}

		public static string TempLogPath()
		{
			return FileNamesPaths.GetApplicationDataPath() + "/logs";
		}

	}
}
