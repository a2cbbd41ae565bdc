/*
 * Receives file uploads over HTTP, possibly split into several requests. ProcessRequest looks up
 * the user from the SessionId header and passes only POST requests to HandleUpload. UploadMetadata
 * validates the Filename, PartNo, NoOfParts and UploadId headers. The first part creates a new
 * server file, and later parts append to the file named by UploadId. After the last part,
 * FinalizeUpload returns the image id in an ImageId header; otherwise the UploadId header tells
 * the client which name to send with the next part. Errors become status 401 or 500, and the
 * response is always ended.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Web;
using ImageStoreNET.CMS.Data;
using ImageStoreNET.Classes.Data;
using log4net;

namespace ImageStoreNET.Classes.Handlers
{
	public class UploadHandler : IHttpHandler
	{
		/// <summary>
		/// The handler keeps no instance state, since all work uses locals and static members, so
		/// one instance can serve many requests.
		/// </summary>
		public bool IsReusable
		{
			get { return true; }
		}

		private static readonly ILog Log = LogManager.GetLogger(typeof(UploadHandler));

		public void ProcessRequest(HttpContext context)
		{
			HttpRequest request = context.Request;
			HttpResponse response = context.Response;

			try
			{
				string tagName = request.HttpMethod;
				string sessionId = request.Headers["SessionId"];
				// A missing header and an unknown session both end in the AccessDeniedException
				// handler and a 401.
				if (string.IsNullOrEmpty(sessionId)) throw new AccessDeniedException();

				User identity = DataFactory.Instance.GetIdentityBySession(sessionId);
				if (identity == null)
				{
					if (Log.IsErrorEnabled) Log.Error("GetIdentityBySession for session = " + sessionId + " returned null");
					throw new AccessDeniedException();
				}

				// Other methods pass the checks but do nothing, leaving an empty response.
				if (tagName == "POST")
				{
					HandleUpload(request, response, sessionId, identity);
				}
			}
			catch (AccessDeniedException ex)
			{
				Log.Error("Access denied exception caught " + ex.Message, ex);
				response.StatusCode = 401;
				response.StatusDescription = "Access is denied";
			}
			catch (Exception ex)
			{
				Log.Error("Error uploading image", ex);
				response.StatusCode = 500;
				// Line breaks are replaced because the status description is sent in the HTTP
				// status line.
				response.StatusDescription = ("Server error occured " + ex.Message).Replace("\r", " ").Replace("\n", " ");
			}
			finally
			{
				response.End();
			}
		}

		#region Get and Post methods

		private static void HandleUpload(HttpRequest request, HttpResponse response, string sessionId, User user)
		{
			UploadMetadata uploadData = new UploadMetadata(request.Headers);

			int requestLength = request.ContentLength;

			Log.Info(string.Format("Start receiving image {0} part {1}/{2} with {3} bytes for session {4} and upload id {5}",
				uploadData.Filename, uploadData.PartNo, uploadData.NoOfParts, requestLength, sessionId, uploadData.UploadId ?? "<null>"));

			// Path.GetFileName drops any directory part of the client-supplied file name.
			var uploadFile = DataFactory.Instance.GetUploadFile(user.Name, uploadData.UploadId, Path.GetFileName(uploadData.Filename));

			// UploadId is null only for the first part, because UploadMetadata reads it only when
			// PartNo > 1. CreateNew then fails if the file already exists, and later parts append.
			FileStream targetStream = (uploadData.UploadId == null) ?
				new FileStream(uploadFile.FullName, FileMode.CreateNew) :
				new FileStream(uploadFile.FullName, FileMode.Append, FileAccess.Write, FileShare.Write);

			using (BinaryWriter writer = new BinaryWriter(targetStream))
			{
				// Copies the body in chunks of up to 64 KB, shrinking the last chunk. A
				// 150000-byte body is read as 65536, 65536 and 18928 bytes.
				int bufferSize = 65536;
				while (requestLength > 0)
				{
					if (requestLength < bufferSize)
						bufferSize = requestLength;

					byte[] bin = request.BinaryRead(bufferSize);
					writer.Write(bin);

					requestLength -= bufferSize;
				}
			}

			// Part numbers start at 1, so a request without part headers (1 of 1) is finalized at
			// once.
			if (uploadData.PartNo == uploadData.NoOfParts)
			{
				Log.Debug("Upload completed, starting finalize");
				int id = DataFactory.Instance.FinalizeUpload(uploadFile, user.Name, uploadData.Filename);
				response.AddHeader("ImageId", id.ToString());
				Log.Info("Upload completed, assigned id " + id);
			}
			else
			{
				// The server file name becomes the UploadId the client must send with each
				// following part.
				response.AddHeader("UploadId", uploadFile.Name);
				Log.Info("Upload part " + uploadData.PartNo + "/" + uploadData.NoOfParts + " completed, assigned uploadid " + uploadFile.Name);
			}
		}

		#endregion

		#region Inner classes

		public class UploadMetadata
		{
			public string Filename { get { return _filename; } }
			public string UploadId { get; set; }
			public int PartNo { get { return _partNo; } }
			public int NoOfParts { get { return _noOfParts; } }

			private readonly string _filename;
			private readonly int _partNo;
			private readonly int _noOfParts;

			/// <summary>
			/// Filename is required, and PartNo and NoOfParts default to 1. A part number above the
			/// part count is rejected. Parts after the first need an UploadId that is a bare file
			/// name and not made only of dots, such as "..".
			/// </summary>
			public UploadMetadata(NameValueCollection headers)
			{
				if (headers == null) throw new ArgumentNullException("headers");

				_filename = headers["Filename"];
				if (_filename == null) throw new ApplicationException("Missing request header Filename");

				_partNo = ParseInt(headers["PartNo"], 1);
				_noOfParts = ParseInt(headers["NoOfParts"], 1);
				if (PartNo > NoOfParts) throw new ApplicationException(string.Format("Illegal part. Received part {0} of {1} parts.", PartNo, NoOfParts));
				if (PartNo > 1)
				{
					UploadId = headers["UploadId"];
					if (string.IsNullOrEmpty(UploadId)) throw new ApplicationException(string.Format("Cannot receive part {0} of {1} if UploadId is missing", PartNo, NoOfParts));
					if (UploadId != Path.GetFileName(UploadId) || UploadId.Trim('.').Length == 0) throw new ApplicationException("Illegal UploadId " + UploadId);
				}
			}

			/// <summary>
			/// Returns defaultValue for null, empty or non-numeric text, so "abc" gives the
			/// default.
			/// </summary>
			private static int ParseInt(string value, int defaultValue)
			{
				if (string.IsNullOrEmpty(value))
					return defaultValue;

				int i;
				if (!int.TryParse(value, out i)) return defaultValue;

				return i;
			}
		}

		#endregion
	}
}
