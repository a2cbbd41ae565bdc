/*
 * Uploads a list of local files to an HTTP upload handler as POSTs of at most 64 KB each, sending
 * one request at a time and starting the next only after the previous response arrives.
 * UploadFiles opens every file, sums their lengths and calls UploadData. UploadData either starts
 * the next file or moves on to the next part, then builds the request with its headers.
 * OnRequestCallback writes one chunk from the current stream, and OnResponseCallback reads the
 * server's headers before calling UploadData again. The file counter, current stream, part number
 * and byte totals are shared by these callbacks, and results are reported only through the
 * progress, finished and error events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Browser;
using System.Windows;

namespace QuasaRo.Uploader.Util
{
    public class UploadUtil
    {
        public delegate void ProgressHandler(object sender, ProgressEventArgs progress);

        public delegate void UploadHandler(object sender, FilesUploadedArgs progress);

        public delegate void ErrorHandler(object sender, ErrorArgs error);

        /// <summary>
        /// Size of one chunk; it sets both the part count and the read buffer. A 150,000-byte file
        /// gives ceiling(150000 / 65536) = 3 parts of 65536, 65536 and 18928 bytes.
        /// </summary>
        private const long MaxRequestLength = 65536;
        private readonly FileInfo[] _files;
        private readonly List<int> _imageID;
        private readonly BackgroundWorker _uploadWorker = new BackgroundWorker();

        private int _fileCounter;
        private long _totalBytes;
        private long _bytesTransfered;

        private string _url;
        private string _sessionID;

        private List<Stream> _fileStreams;

        // stuff used to be able to client-side chunking
        //
        // filename of file currently uploaded
        private string _currentFilename;
        private Stream _currentStream;
        // 1-based part number of 
        // current chunk
        private int _currentPartNo;
        // number of parts into which the file
        // has been divided for upload
        private int _currentNoOfParts;
        // ID of the asynchronous upload which the
        // server is managing for this file
        private string _currentUploadId;
        // flag used to indicate whether the
        // upload process for the current file
        // currently is in progress
        private bool _currentFileUploadInProgress;

        /// <summary>
        /// Only an empty string selects the default URL, built from the hosting application's
        /// scheme, host and port plus "/uploadhandler.ashx"; any other value, null included, is
        /// stored as given.
        /// </summary>
        public UploadUtil(FileInfo[] files, string sessionID, string uploadHandlerURL)
        {
            _files = files;
            _sessionID = sessionID;
            _imageID = new List<int>(files.Length);
            _fileStreams = new List<Stream>(files.Length);

            if (uploadHandlerURL == string.Empty)
            {
                _url = Application.Current.Host.Source.Scheme +
                    Uri.SchemeDelimiter +
                    Application.Current.Host.Source.Host +
                    ":" +
                    Application.Current.Host.Source.Port +
                    "/uploadhandler.ashx";
            }
            else
            {
                _url = uploadHandlerURL;
            }
        }

        public event ProgressHandler ProgressChanged;
        public event UploadHandler UploadFinshed;
        public event ErrorHandler UploadError;

        public void UploadFiles()
        {
            // Makes WebRequest.Create use the client HTTP stack for http URLs; https URLs are not
            // registered here.
            WebRequest.RegisterPrefix("http://", WebRequestCreator.ClientHttp);

            // All files are opened before anything is sent, and each stream stays open until its
            // file is confirmed by an ImageID.
            foreach (var file in _files)
            {
                _fileStreams.Add(file.OpenRead());
            }

            _totalBytes = 0L;
            foreach (var stream in _fileStreams)
            {
                _totalBytes += stream.Length;
            }

            // Returns as soon as the first request is started; the rest of the upload runs in the
            // callbacks.
            UploadData();
        }

        private void UploadData()
        {
            // When no file is in progress, either the next file starts or, once the counter passes
            // the last file, 100% and the collected IDs are reported; an empty file array finishes
            // at once with an empty list.
            if (!_currentFileUploadInProgress)
            {
                if (_fileCounter >= _files.Length)
                {
                    OnProgressChanged(100, _totalBytes, _bytesTransfered);
                    OnUploadFinished(_imageID);
                    return;
                }
                // start new file
                _currentStream = _fileStreams[_fileCounter];
                // A zero-length file gives 0 parts and a file of up to 65536 bytes gives 1, so
                // neither sends the chunk headers below.
                _currentNoOfParts = (int)Math.Ceiling(1 * _currentStream.Length / (double)MaxRequestLength);
                _currentPartNo = 1;
                // Cleared so a new file never sends the previous file's upload ID.
                _currentUploadId = null;
                _currentFilename = _files[_fileCounter].Name;
                _currentFileUploadInProgress = true;
            }
            else
            {
                // continuing with the current file
                var percentUploaded = (int)(100 * (1 * _bytesTransfered / (double)_totalBytes));
                // Percent is truncated, e.g. 100,000 of 400,000 bytes gives 25; progress is raised
                // only before continuation parts and at the very end, not when a new file starts.
                if (ProgressChanged != null)
                {
                    ProgressChanged(this, new ProgressEventArgs(percentUploaded, _totalBytes, _bytesTransfered));
                }
                // Part numbers are 1-based, and the increment happens before the request for that
                // part is built.
                _currentPartNo++;
            }

            try
            {
                var request = (HttpWebRequest)WebRequest.Create(new Uri(_url, UriKind.Absolute));
                request.Method = "POST";
                request.ContentType = "multipart/form-data";
                request.Headers["Filename"] = _currentFilename;
                request.Headers["SessionId"] = _sessionID;
                // Chunk headers are sent only for multi-part files, and UploadId only once the
                // server has returned one.
                if (_currentNoOfParts > 1)
                {
                    request.Headers["NoOfParts"] = _currentNoOfParts.ToString();
                    request.Headers["PartNo"] = _currentPartNo.ToString();
                    if (!string.IsNullOrEmpty(_currentUploadId))
                    {
                        request.Headers["UploadId"] = _currentUploadId;
                    }
                }
                // The request travels as the async state, so OnRequestCallback gets it back from
                // the result.
                request.BeginGetRequestStream(new AsyncCallback(OnRequestCallback), request);
            }
            catch (Exception ex)
            {
                // After an error no new request is started, so the whole upload stops here.
                OnError(ex.Message);
            }
        }

        private void OnProgressChanged(int percentUploaded, long totalBytes, long uploadedBytes)
        {
            if (ProgressChanged != null)
            {
                ProgressChanged(this, new ProgressEventArgs(percentUploaded, totalBytes, uploadedBytes));
            }
        }

        private void OnUploadFinished(List<int> imageID)
        {
            if (UploadFinshed != null)
            {
                UploadFinshed(this, new FilesUploadedArgs(imageID));
            }
        }

        private void OnError(string errorDescription)
        {
            if (UploadError != null)
            {
                UploadError(this, new ErrorArgs(errorDescription));
            }
        }

        /// <summary>
        /// Read may return fewer bytes than the buffer holds, as on the last part; only the bytes
        /// actually read are written and counted.
        /// </summary>
        private void OnRequestCallback(IAsyncResult asynchronousResult) 
        { 
            try
            {
                var request = (HttpWebRequest)asynchronousResult.AsyncState; 

                // Get reference to the request stream
                var streamRequest = request.EndGetRequestStream(asynchronousResult); 

                // Create a buffer of 'max 64K' size 
                var bytebuffer = new byte[MaxRequestLength]; 
                
                // Read bytes from the image . file into the buffer
                var readBytes = _currentStream.Read(bytebuffer, 0, bytebuffer.Length);
                
                // Write the bytes in the readbuffer into the request network stream
                streamRequest.Write(bytebuffer, 0, readBytes);
                // The request body is closed before the response is requested.
                streamRequest.Close();
                // Bytes are counted as sent when written, before the server has accepted them.
                _bytesTransfered += readBytes;

                // Begin reading the response of the POST
                // Send the HTTP request to the server
                request.BeginGetResponse(OnResponseCallback, request); 
            }
            catch (Exception ex)
            {
                OnError(ex.Message);
            }
        }

        /// <summary>
        /// An empty response body means the part was accepted; any content stops the upload with a
        /// fixed error message.
        /// </summary>
        private void OnResponseCallback(IAsyncResult asynchronousResult) 
        {
            try
            {
                // Get the HTTP response object
                var request = (HttpWebRequest)asynchronousResult.AsyncState;
                var httpWebResp = (HttpWebResponse)request.EndGetResponse(asynchronousResult);
                var responseStream = httpWebResp.GetResponseStream();
                var streamReader = new StreamReader(responseStream, System.Text.Encoding.UTF8);

                // if response stream is not empty, there was an error
                var content = streamReader.ReadToEnd();
                httpWebResp.Close();
                responseStream.Close();

                // if there was an error reported, stop uploading
                // and report it through the error event
                if (!string.IsNullOrEmpty(content))
                {
                    OnError("Kommunikationsfel");
                    return; // nothing more to do then
                }

                // Overwritten by every response and sent back with the next part when it is not
                // empty.
                _currentUploadId = httpWebResp.Headers["UploadID"];

                var imageID = 0; // imageID is not returned until entire image is uploaded
                // A missing or non-numeric ImageID header leaves 0, so the same file continues
                // with its next part.
                int.TryParse(httpWebResp.Headers["ImageID"], out imageID);
                // A positive ImageID ends the file: its stream is closed, the ID is recorded in
                // file order and the flag is cleared, so UploadData starts the next file.
                if (imageID > 0)
                {
                    // done with current file
                    _fileStreams[_fileCounter].Close();
                    _imageID.Add(imageID);
                    _fileCounter++;
                    _currentFileUploadInProgress = false;
                }

                // continue upload
                UploadData();
            }
            catch (Exception ex)
            {
                OnError(ex.Message);
            }
        }

        /// <summary>
        /// Carries the truncated percentage with the total and uploaded byte counts it was computed
        /// from.
        /// </summary>
        public class ProgressEventArgs : EventArgs
        {
            public ProgressEventArgs(int percentUploaded, long totalBytes, long uploadedBytes)
            {
                PercentUploaded = percentUploaded;
                TotalBytes = totalBytes;
                UploadedBytes = uploadedBytes;
            }

            public int PercentUploaded { get; set; }
            public long TotalBytes { get; set; }
            public long UploadedBytes { get; set; }

        }

        /// <summary>
        /// Holds the same list the uploader fills, one ID for each completed file in the order the
        /// files were given.
        /// </summary>
        public class FilesUploadedArgs : EventArgs
        {
            public List<int> ImageID;
            public FilesUploadedArgs(List<int> imageID)
            {
                ImageID = imageID;
            }
        }

        /// <summary>
        /// Carries the message text passed to OnError, either an exception message or the fixed
        /// communication-error text.
        /// </summary>
        public class ErrorArgs : EventArgs
        {
            public ErrorArgs(string description)
            {
                ErrorDescription = description;
            }

            public string ErrorDescription { get; set; }
        }
    }
}
