// Stand-in for the EverDoc phone service, the web service that the phone app uploads scanned
// documents to and that EverDoc.Services.MobileService polls. It serves the calls MobileService
// makes, under <base>/documents: list a user's documents, download one, delete one, upload one.
// Documents are kept as files in a folder per user id.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace MobileServer
{
    public sealed class MobileServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _storageFolder;
        private readonly Thread _thread;

        /// <summary>
        /// The address MobileService is to be given, e.g. http://127.0.0.1:5080/api/v1/.
        /// </summary>
        public string BaseAddress { get; }

        public MobileServer(int port, string storageFolder)
        {
            BaseAddress = $"http://127.0.0.1:{port}/api/v1/";
            _storageFolder = storageFolder;
            Directory.CreateDirectory(_storageFolder);
            _listener.Prefixes.Add(BaseAddress);
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true, Name = "MobileServer" };
            _thread.Start();
        }

        /// <summary>
        /// Keeps a document for the user, as an upload from the phone would; returns its id.
        /// </summary>
        public string AddDocument(string uuid, string name, byte[] content)
        {
            string id = Guid.NewGuid().ToString("N");
            string folder = Path.Combine(_storageFolder, uuid);
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, id), content);
            File.WriteAllText(Path.Combine(folder, id + ".name"), name);
            return id;
        }

        public IEnumerable<string> DocumentNames(string uuid)
        {
            string folder = Path.Combine(_storageFolder, uuid);
            return Directory.Exists(folder)
                ? Directory.GetFiles(folder, "*.name").Select(File.ReadAllText).ToList()
                : new List<string>();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                try
                {
                    Handle(context);
                }
                catch (Exception e)
                {
                    Respond(context.Response, 500, Error(500, e.Message));
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string path = request.Url.AbsolutePath.Substring(new Uri(BaseAddress).AbsolutePath.Length).Trim('/');
            string[] parts = path.Split('/');
            if (parts.Length < 2 || parts[0] != "documents" || !IsValidId(parts[1]) || (parts.Length > 2 && !IsValidId(parts[2])))
            {
                Respond(context.Response, 404, Error(404, "Not found"));
                return;
            }

            string folder = Path.Combine(_storageFolder, parts[1]);
            if (parts.Length == 2 && request.HttpMethod == "GET")
            {
                var documents = Directory.Exists(folder)
                    ? Directory.GetFiles(folder, "*.name").Select(f => DocumentJson(folder, Path.GetFileNameWithoutExtension(f)))
                    : Enumerable.Empty<string>();
                Respond(context.Response, 200, Envelope("\"documents\":[" + string.Join(",", documents) + "]"));
            }
            else if (parts.Length == 2 && request.HttpMethod == "POST")
            {
                var (name, content) = ReadUploadedFile(request);
                string id = AddDocument(parts[1], name, content);
                Respond(context.Response, 201, Envelope("\"file\":" + DocumentJson(folder, id)));
            }
            else if (parts.Length == 3 && File.Exists(Path.Combine(folder, parts[2])))
            {
                string file = Path.Combine(folder, parts[2]);
                if (request.HttpMethod == "GET")
                {
                    byte[] content = File.ReadAllBytes(file);
                    context.Response.StatusCode = 200;
                    context.Response.ContentType = "application/octet-stream";
                    context.Response.ContentLength64 = content.Length;
                    context.Response.OutputStream.Write(content, 0, content.Length);
                    context.Response.Close();
                }
                else if (request.HttpMethod == "DELETE")
                {
                    string json = DocumentJson(folder, parts[2]);
                    File.Delete(file);
                    File.Delete(file + ".name");
                    Respond(context.Response, 200, Envelope("\"file\":" + json));
                }
                else
                {
                    Respond(context.Response, 405, Error(405, "Method not allowed"));
                }
            }
            else
            {
                Respond(context.Response, 404, Error(404, "Not found"));
            }
        }

        private static bool IsValidId(string id)
        {
            return id.Length > 0 && id.All(char.IsLetterOrDigit);
        }

        /// <summary>
        /// Reads the first file part of a multipart/form-data upload.
        /// </summary>
        private static (string Name, byte[] Content) ReadUploadedFile(HttpListenerRequest request)
        {
            byte[] body;
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                body = memory.ToArray();
            }

            string boundary = "--" + request.ContentType.Split(';').Select(p => p.Trim())
                .First(p => p.StartsWith("boundary=", StringComparison.OrdinalIgnoreCase)).Substring(9).Trim('"');
            var latin1 = Encoding.GetEncoding("ISO-8859-1");
            string text = latin1.GetString(body);
            int partStart = text.IndexOf(boundary, StringComparison.Ordinal) + boundary.Length;
            int headerEnd = text.IndexOf("\r\n\r\n", partStart, StringComparison.Ordinal);
            string headers = text.Substring(partStart, headerEnd - partStart);
            int contentEnd = text.IndexOf("\r\n" + boundary, headerEnd, StringComparison.Ordinal);

            string name = "upload";
            int nameIndex = headers.IndexOf("filename=", StringComparison.OrdinalIgnoreCase);
            if (nameIndex >= 0)
            {
                name = headers.Substring(nameIndex + 9).Split(';', '\r', '\n')[0].Trim().Trim('"');
            }

            return (name, latin1.GetBytes(text.Substring(headerEnd + 4, contentEnd - headerEnd - 4)));
        }

        private static string DocumentJson(string folder, string id)
        {
            string file = Path.Combine(folder, id);
            var info = new FileInfo(file);
            string name = File.ReadAllText(file + ".name");
            return "{\"documentId\":\"" + id + "\",\"size\":" + info.Length
                   + ",\"name\":\"" + Escape(name) + "\",\"uploadDate\":\"" + info.LastWriteTimeUtc.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture) + "\"}";
        }

        private static string Envelope(string data)
        {
            return "{\"meta\":{\"status\":true,\"error\":null,\"nextCheckInterval\":30},\"data\":{" + data + "}}";
        }

        private static string Error(int code, string message)
        {
            return "{\"meta\":{\"status\":false,\"error\":{\"code\":" + code + ",\"message\":\"" + Escape(message) + "\",\"customerMessage\":\"\"},\"nextCheckInterval\":30},\"data\":null}";
        }

        private static string Escape(string text)
        {
            var builder = new StringBuilder();
            foreach (char c in text)
            {
                if (c == '"' || c == '\\') builder.Append('\\').Append(c);
                else if (c < ' ') builder.AppendFormat(CultureInfo.InvariantCulture, "\\u{0:x4}", (int)c);
                else builder.Append(c);
            }
            return builder.ToString();
        }

        private static void Respond(HttpListenerResponse response, int statusCode, string json)
        {
            byte[] content = Encoding.UTF8.GetBytes(json);
            response.StatusCode = statusCode;
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = content.Length;
            response.OutputStream.Write(content, 0, content.Length);
            response.Close();
        }

        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
        }

        /// <summary>
        /// mono MobileServer.exe [port] [storage folder] — serves until Enter is pressed.
        /// </summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 5080;
            string folder = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "EverDocMobileServer");
            using (var server = new MobileServer(port, folder))
            {
                Console.WriteLine($"Phone service stand-in at {server.BaseAddress} (documents in {folder}). Press Enter to stop.");
                Console.ReadLine();
            }
        }
    }
}
