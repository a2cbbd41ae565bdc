/*
 * A console program that logs in to a site's data service, picks an album, uploads one file, moves
 * the new image into that album and checks that it is listed there. Every call is asynchronous,
 * but Run blocks after each one on a single AutoResetEvent that the completed handlers and the
 * upload callbacks set. The calls therefore run one at a time, and each result is read from a
 * shared field before the next call starts.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Windows;
using QuasaRo.Uploader.ExternDataServiceProxy;
using QuasaRo.Uploader.Util;

namespace QuasaRo.Uploader.Example
{
    /// <summary>
    /// Does the host's part that the Silverlight application did: logs in to the site's ExternDataService, lists the
    /// albums, uploads a file to the site's upload handler with UploadUtil and moves the new image into the album.
    /// </summary>
    public class UploaderExample
    {
        /// <summary>
        /// A trailing slash on the site URL is trimmed first, so the slash before this path is not
        /// doubled.
        /// </summary>
        private const string ServicePath = "/ImageStoreNET/WS/ExternDataService.asmx";
        /// <summary>
        /// Only the upload has a time limit; Wait&lt;T&gt; waits on the service calls with none.
        /// </summary>
        private static readonly TimeSpan UploadTimeout = TimeSpan.FromMinutes(10);

        /// <summary>
        /// An AutoResetEvent resets itself after it releases one WaitOne, so each Set releases
        /// exactly one wait, and the same event serves every step in turn.
        /// </summary>
        private readonly AutoResetEvent _done = new AutoResetEvent(false);
        private AsyncCompletedEventArgs _completed;
        private UploadUtil.FilesUploadedArgs _uploaded;
        private string _uploadError;

        public static int Main(string[] args)
        {
            // Exit codes are 2 for a wrong argument count, 1 for any failure and 0 for success.
            if (args.Length != 7)
            {
                Console.Error.WriteLine("usage: UploaderExample.exe <site url> <user> <password> <album> <file> <crypto key> <crypto iv>");
                Console.Error.WriteLine("  album: its name or id; crypto key and iv: the site's TripleDES key and IV (base64) for the login");
                return 2;
            }

            try
            {
                new UploaderExample().Run(args[0], args[1], args[2], args[3], new FileInfo(args[4]), args[5], args[6]);
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Failed: " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message));
                return 1;
            }
        }

        public void Run(string siteUrl, string user, string password, string albumName, FileInfo file, string cryptoKey, string cryptoIV)
        {
            // the service keeps the login in the forms and session cookies
            BasicHttpBinding binding = new BasicHttpBinding();
            binding.AllowCookies = true;
            // Raises the limit on the size of a response to 16 MB (16 × 1024 × 1024 = 16,777,216
            // bytes).
            binding.MaxReceivedMessageSize = 16 * 1024 * 1024;
            ExternDataServiceSoapClient client = new ExternDataServiceSoapClient(binding, new EndpointAddress(siteUrl.TrimEnd('/') + ServicePath));
            // All four completed events go to one handler, and Wait<T> casts the stored result to
            // the type it expects, so the waits must follow the same order as the calls.
            client.LoginCompleted += OnCompleted;
            client.GetAlbumsCompleted += OnCompleted;
            client.UpdateImageCompleted += OnCompleted;
            client.GetImagesByAlbumCompleted += OnCompleted;

            // The user name and the password are each encrypted with the same key and IV.
            client.LoginAsync(EncryptString(user, cryptoKey, cryptoIV), EncryptString(password, cryptoKey, cryptoIV));
            string sessionID = Wait<LoginCompletedEventArgs>().Result;
            // A null or empty session ID means the site refused the login.
            if (string.IsNullOrEmpty(sessionID))
                throw new ApplicationException("The site refused the login of " + user);
            Console.WriteLine("Logged in as " + user + ", session " + sessionID);

            client.GetAlbumsAsync();
            ExternAlbumData album = null;
            foreach (ExternAlbumData a in Wait<GetAlbumsCompletedEventArgs>().Result)
            {
                Console.WriteLine("Album " + a.AlbumID + " " + a.Name + " (in " + a.ParentAlbumID + ")");
                // An album matches by its name or by its numeric ID written as text; if several
                // albums match, the last one wins.
                if (a.Name == albumName || a.AlbumID.ToString() == albumName)
                    album = a;
            }
            if (album == null)
                throw new ApplicationException("No album " + albumName);

            // the upload handler is at the root of the site (Host.Source)
            Application.Current.Host.Source = new Uri(siteUrl);
            // The session ID from the login is passed on to the upload.
            UploadUtil upload = new UploadUtil(new FileInfo[] { file }, sessionID, string.Empty);
            upload.ProgressChanged += delegate(object sender, UploadUtil.ProgressEventArgs progress)
            {
                Console.WriteLine("Uploaded " + progress.PercentUploaded + "%");
            };
            upload.UploadFinshed += delegate(object sender, UploadUtil.FilesUploadedArgs uploaded)
            {
                _uploaded = uploaded;
                _done.Set();
            };
            upload.UploadError += delegate(object sender, UploadUtil.ErrorArgs error)
            {
                _uploadError = error.ErrorDescription;
                _done.Set();
            };
            upload.UploadFiles();
            // WaitOne returns false if neither upload callback sets the event within ten minutes.
            if (!_done.WaitOne(UploadTimeout))
                throw new TimeoutException("The upload of " + file.Name + " did not finish");
            // Only the error callback sets _uploadError, so it stays null after a successful
            // upload.
            if (_uploadError != null)
                throw new ApplicationException("The upload failed: " + _uploadError);

            // an uploaded image is in no album until it is moved there
            int imageID = _uploaded.ImageID[0];
            // Only the first uploaded image ID is used, because one file was given.
            client.UpdateImageAsync(imageID, album.AlbumID, null, null);
            if (!Wait<UpdateImageCompletedEventArgs>().Result)
                throw new ApplicationException("The site did not move image " + imageID + " into album " + album.Name);

            client.GetImagesByAlbumAsync(album.AlbumID);
            // The image is listed only if it appears in the album; otherwise nothing is printed.
            foreach (ExternImageData image in Wait<GetImagesByAlbumCompletedEventArgs>().Result)
            {
                if (image.ImageID == imageID)
                    Console.WriteLine("Image " + imageID + " (" + image.OriginalFilename + ") is in album " + album.Name);
            }
        }

        /// <summary>
        /// The arguments are stored before Set, so the waiting thread reads the result of this
        /// call.
        /// </summary>
        private void OnCompleted(object sender, AsyncCompletedEventArgs e)
        {
            _completed = e;
            _done.Set();
        }

        /// <summary>
        /// Blocks with no time limit; if a call of another kind completed, the cast throws
        /// InvalidCastException.
        /// </summary>
        private T Wait<T>() where T : AsyncCompletedEventArgs
        {
            _done.WaitOne();
            return (T)_completed;
        }

        /// <summary>
        /// Encrypts a login field as ExternDataService decrypts it: TripleDES of the UTF-8 text, in base64.
        /// </summary>
        private static string EncryptString(string data, string key, string iv)
        {
            // The key and the IV come from base64, and a length that TripleDES does not accept
            // makes these setters throw.
            TripleDESCryptoServiceProvider provider = new TripleDESCryptoServiceProvider();
            provider.Key = Convert.FromBase64String(key);
            provider.IV = Convert.FromBase64String(iv);
            ICryptoTransform transform = provider.CreateEncryptor();
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            MemoryStream stream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(stream, transform, CryptoStreamMode.Write);
            cryptoStream.Write(bytes, 0, bytes.Length);
            // FlushFinalBlock writes the last padded block; without it the ciphertext would be cut
            // short.
            cryptoStream.FlushFinalBlock();
            cryptoStream.Close();
            return Convert.ToBase64String(stream.ToArray());
        }
    }
}
