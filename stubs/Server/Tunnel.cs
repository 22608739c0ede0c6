// Part of the server stand-in: the https of the accounts service. A CONNECT that comes through the proxy setting is
// answered, then the connection speaks TLS with the stand-in's own certificate (certificate.pem in its data folder,
// made at start for the host the Library reaches over https) and goes on as an ordinary request to the same routes.
using System;
using System.Buffers;
using System.IO;
using System.IO.Pipelines;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Connections;

static class Tunnel
{
    public static X509Certificate2 MakeCertificate(string dataDir)
    {
        using RSA rsa = RSA.Create(2048);
        CertificateRequest request = new CertificateRequest("CN=Library server stand-in", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        SubjectAlternativeNameBuilder names = new SubjectAlternativeNameBuilder();
        names.AddDnsName("api.studio.example");
        request.CertificateExtensions.Add(names.Build());
        using X509Certificate2 made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        File.WriteAllText(Path.Combine(dataDir, "certificate.pem"), made.ExportCertificatePem());
        return X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
    }

    public static async Task Run(ConnectionContext connection, ConnectionDelegate next, X509Certificate2 certificate)
    {
        PipeReader input = connection.Transport.Input;
        while (true)
        {
            ReadResult result = await input.ReadAsync();
            ReadOnlySequence<byte> buffer = result.Buffer;
            string head = Encoding.ASCII.GetString(buffer.Slice(0, Math.Min(buffer.Length, 8192)).ToArray());
            if (!head.StartsWith("CONNECT ") && !"CONNECT ".StartsWith(head))
            {
                input.AdvanceTo(buffer.Start);
                await next(connection);
                return;
            }
            int end = head.IndexOf("\r\n\r\n");
            if (end >= 0)
            {
                input.AdvanceTo(buffer.GetPosition(end + 4));
                break;
            }
            if (result.IsCompleted) return;
            input.AdvanceTo(buffer.Start, buffer.End);
        }

        await connection.Transport.Output.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
        SslStream tls = new SslStream(new PipeStream(connection.Transport));
        await tls.AuthenticateAsServerAsync(certificate);
        connection.Transport = new TlsPipe { Input = PipeReader.Create(tls), Output = PipeWriter.Create(tls) };
        await next(connection);
    }

    class TlsPipe : IDuplexPipe
    {
        public PipeReader Input { get; set; }
        public PipeWriter Output { get; set; }
    }

    // The connection's two pipes as one stream, for SslStream.
    class PipeStream : Stream
    {
        readonly Stream reader, writer;
        public PipeStream(IDuplexPipe pipe) { reader = pipe.Input.AsStream(); writer = pipe.Output.AsStream(); }
        public override bool CanRead { get { return true; } }
        public override bool CanWrite { get { return true; } }
        public override bool CanSeek { get { return false; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override int Read(byte[] b, int offset, int count) { return reader.Read(b, offset, count); }
        public override ValueTask<int> ReadAsync(Memory<byte> b, CancellationToken token = default) { return reader.ReadAsync(b, token); }
        public override void Write(byte[] b, int offset, int count) { writer.Write(b, offset, count); }
        public override ValueTask WriteAsync(ReadOnlyMemory<byte> b, CancellationToken token = default) { return writer.WriteAsync(b, token); }
        public override void Flush() { writer.Flush(); }
        public override Task FlushAsync(CancellationToken token) { return writer.FlushAsync(token); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }
}
