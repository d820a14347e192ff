// Stand-in for the servers that can't be had here: the registration server (regservice.example and its
// subdomains) and the hosts of the PAD files. It is an HTTP proxy on 127.0.0.1, port STUBS_PORT.
// The registration server is a licence server, so its stand-in always refuses: every request to it,
// over http or over https (CONNECT, with a self-signed certificate written as PEM to STUBS_CERT), is
// answered "notfound". Any other http://HOST/PATH is answered with the file HOST/PATH under STUBS_WWW,
// or 404. Each request is written as one line (host, path and query) to STUBS_LOG.
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace Stubs
{
    public class Program
    {
        private static readonly string www = Environment.GetEnvironmentVariable("STUBS_WWW");
        private static readonly string log = Environment.GetEnvironmentVariable("STUBS_LOG");
        private static X509Certificate2 certificate;

        public static void Main()
        {
            certificate = MakeCertificate();
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(Environment.GetEnvironmentVariable("STUBS_PORT")));
            listener.Start();
            File.WriteAllText(Environment.GetEnvironmentVariable("STUBS_CERT"), certificate.ExportCertificatePem());
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Task.Run(() => Serve(client));
            }
        }

        private static X509Certificate2 MakeCertificate()
        {
            using (RSA key = RSA.Create(2048))
            {
                CertificateRequest request = new CertificateRequest("CN=regservice.example", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                SubjectAlternativeNameBuilder names = new SubjectAlternativeNameBuilder();
                names.AddDnsName("regservice.example");
                names.AddDnsName("*.regservice.example");
                request.CertificateExtensions.Add(names.Build());
                using (X509Certificate2 cert = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(30)))
                    return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null);
            }
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    string[] request = ReadRequestLine(stream).Split(' ');
                    if (request[0] == "CONNECT")
                    {
                        string host = request[1].Split(':')[0];
                        if (!IsRegistrationServer(host))
                        {
                            Answer(stream, "502 Bad Gateway", "");
                            return;
                        }
                        Write(stream, "HTTP/1.1 200 Connection Established\r\n\r\n");
                        SslStream ssl = new SslStream(stream);
                        ssl.AuthenticateAsServer(certificate);
                        Log(host + ReadRequestLine(ssl).Split(' ')[1]);
                        Answer(ssl, "200 OK", "notfound");
                        return;
                    }

                    Uri uri = new Uri(request[1]);
                    Log(uri.Host + uri.PathAndQuery);
                    string file = Path.Combine(www, uri.Host, uri.AbsolutePath.TrimStart('/'));
                    if (IsRegistrationServer(uri.Host))
                        Answer(stream, "200 OK", "notfound");
                    else if (File.Exists(file))
                        Answer(stream, "200 OK", File.ReadAllText(file));
                    else
                        Answer(stream, "404 Not Found", "");
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("stub: " + e.Message);
                }
            }
        }

        private static bool IsRegistrationServer(string host)
        {
            return host == "regservice.example" || host.EndsWith(".regservice.example");
        }

        /// <summary>
        /// Reads the head of a request and returns its first line
        /// </summary>
        private static string ReadRequestLine(Stream stream)
        {
            StringBuilder head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0)
                    throw new IOException("request ended early");
                head.Append((char)b);
            }
            return head.ToString().Split("\r\n")[0];
        }

        private static void Answer(Stream stream, string status, string body)
        {
            byte[] content = Encoding.UTF8.GetBytes(body);
            Write(stream, "HTTP/1.1 " + status + "\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n");
            stream.Write(content);
            stream.Flush();
        }

        private static void Write(Stream stream, string text)
        {
            stream.Write(Encoding.ASCII.GetBytes(text));
        }

        private static void Log(string line)
        {
            lock (log)
                File.AppendAllText(log, line + "\n");
        }
    }
}
