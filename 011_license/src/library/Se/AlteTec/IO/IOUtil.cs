using System;
using System.Collections.Generic;
using System.IO;
using System.Web;

namespace Se.AlteTec.IO
{
	public class IOUtil
	{
		private IOUtil() {}

		/// <summary>
		/// A file in directory that does not exist yet, named by nameLength random letters and digits and extension
		/// (with or without its dot), all in lower case (the callers find the files by lower-cased names).
		/// </summary>
		public static FileInfo GetNewUniqueFileInfo(DirectoryInfo directory, int nameLength, string extension)
		{
			if (extension == null)
				extension = "";
			else if (extension.Length > 0 && !extension.StartsWith("."))
				extension = "." + extension;
			while (true)
			{
				FileInfo file = new FileInfo(Path.Combine(directory.FullName, (StringUtil.GenerateRandomLetterAndDigitString(nameLength) + extension).ToLower()));
				if (!file.Exists)
					return file;
			}
		}

		public static FileInfo GetNewUniqueFileInfo(string directory, int nameLength, string extension)
		{
			return GetNewUniqueFileInfo(new DirectoryInfo(directory), nameLength, extension);
		}

		/// <summary>
		/// The MIME type of a file name by its extension, "application/octet-stream" if it is not known.
		/// </summary>
		public static string GetContentType(string fileName)
		{
			if (fileName == null || Path.GetExtension(fileName).Length == 0)
				return "application/octet-stream";
			return MimeMapping.GetMimeMapping(fileName);
		}

		public static string GetContentType(FileInfo file)
		{
			return GetContentType(file.Name);
		}

		/// <summary>
		/// Creates the directory and the parents it lacks.
		/// </summary>
		public static void CreateDirectoryRecursive(DirectoryInfo directory)
		{
			if (directory.Exists)
				return;
			if (directory.Parent != null)
				CreateDirectoryRecursive(directory.Parent);
			directory.Create();
			directory.Refresh();
		}

		/// <summary>
		/// Copies the files of source into target (and its sub directories if recursive); existing files are replaced
		/// only if overwrite is set. A file that can't be copied is added to failedFiles, or throws if that is null.
		/// </summary>
		public static void CopyDirectory(string source, string target, bool recursive, bool overwrite, List<string> failedFiles)
		{
			CreateDirectoryRecursive(new DirectoryInfo(target));
			foreach (string file in Directory.GetFiles(source))
			{
				string targetFile = Path.Combine(target, Path.GetFileName(file));
				if (!overwrite && File.Exists(targetFile))
					continue;
				try
				{
					File.Copy(file, targetFile, overwrite);
				}
				catch (Exception)
				{
					if (failedFiles == null)
						throw;
					failedFiles.Add(file);
				}
			}
			if (!recursive)
				return;
			foreach (string directory in Directory.GetDirectories(source))
				CopyDirectory(directory, Path.Combine(target, Path.GetFileName(directory)), true, overwrite, failedFiles);
		}
	}
}
