// Stand-in for the SolleTec server: its memory (devices, linked accounts, codes, wallets, e-notes,
// push tokens) and its work (visual-cryptography shares, device IDs, code texts).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using SharedClient;
using SimpleBase;
using SkiaSharp;

namespace SolleTecServer
{
    public class Device { public APNSDetails Push; }

    public class Link { public string DeviceId, ApplicationId, UserName, AccountName; }

    public class Code
    {
        public string Uid, Application, User, Password, Message, ClientIp, ClientBrowser, ServerIp, EnoteId, Amount;
        public string AccountName;  // the account that answered it
        public bool Acknowledged;   // the device acknowledged its push message
        public QRTypes Type;
        public QRSecurityLevel Level;
        public byte[] Bytes;
        public DateTime Expires;
        public AuthStatus Status;
        public HashSet<string> Unlocked = new HashSet<string>(); // devices that gave a PROTECTED code's password
    }

    public class Wallet { public double Total, Active; }

    public class ENote
    {
        public string Owner, Password, CodeUid;
        public double Amount;
        public DateTime Expires;
        public ENoteStatus Status = ENoteStatus.Waiting;
    }

    public class State
    {
        public readonly string SharesDir;
        public readonly Dictionary<string, Device> Devices = new Dictionary<string, Device>();
        public readonly List<Link> Links = new List<Link>();
        public readonly Dictionary<string, Code> Codes = new Dictionary<string, Code>();
        public readonly Dictionary<string, string> AppSecrets = new Dictionary<string, string>();
        public readonly Dictionary<string, Wallet> Wallets = new Dictionary<string, Wallet>();
        public readonly Dictionary<string, ENote> ENotes = new Dictionary<string, ENote>();

        public static State Current;  // the running server's state (tests host the server in their process)

        public State()
        {
            Current = this;
            SharesDir = Directory.CreateTempSubdirectory("solletec-shares-").FullName;
        }

        public Device Device(string id) => id != null && Devices.TryGetValue(id, out var d) ? d : null;
        public Wallet Wallet(string user) => Wallets.TryGetValue(user ?? "", out var w) ? w : Wallets[user ?? ""] = new Wallet();
        public bool Linked(string device, Code c, string account = null) =>  // with an account: that account's name alone
            Links.Any(l => l.DeviceId == device && l.ApplicationId == c.Application && l.UserName == c.User && (account == null || l.AccountName == account));

        /// <summary>The code whose bytes the app sends back as QrData (or whose uid it names); expired codes time out.</summary>
        public Code Code(byte[] qrData) => qrData?.Length == 16 ? Code(new Guid(qrData).ToString()) : null;
        public Code Code(string uid)
        {
            if (uid == null || !Codes.TryGetValue(uid, out var c)) return null;
            if (c.Status == AuthStatus.Waiting && DateTime.UtcNow > c.Expires) c.Status = AuthStatus.Timeout;
            return c;
        }

        /// <summary>Issues a code: it answers the text its QR holds, base64 of
        /// [security level][domain length n][n domain bytes][16 code bytes]; the domain is the application.</summary>
        public Code Issue(QRTypes type, string application, string user, QRSecurityLevel level, string password,
                          string message, string clientIp, string browser, string serverIp)
        {
            if (type <= QRTypes.Reserved || !Enum.IsDefined(type)) throw new ArgumentException("unknown code type");
            if (string.IsNullOrEmpty(application) || string.IsNullOrEmpty(user)) throw new ArgumentException("application and user are required");
            if (!Enum.IsDefined(level)) throw new ArgumentException("unknown security level");
            if (level == QRSecurityLevel.PROTECTED && string.IsNullOrEmpty(password)) throw new ArgumentException("a PROTECTED code needs a password");
            string[] parts = message?.Split(',');
            if (type == QRTypes.Payment && parts?.Length != 2) throw new ArgumentException("a Payment message is \"amount,transactionId\"");
            if (type == QRTypes.Transaction && parts?.Length != 4) throw new ArgumentException("a Transaction message is \"fromAccount,toAccount,amount,amountInWords\"");
            if (Encoding.UTF8.GetByteCount(application) > 255) throw new ArgumentException("domain too long");
            var guid = Guid.NewGuid();
            var c = new Code
            {
                Uid = guid.ToString(), Bytes = guid.ToByteArray(), Type = type, Application = application, User = user,
                Level = level, Password = password, Message = message,
                ClientIp = clientIp, ClientBrowser = browser, ServerIp = serverIp,
                Amount = type == QRTypes.Payment ? parts[0] : type == QRTypes.Transaction ? parts[2] : null,
                Expires = DateTime.UtcNow.AddMinutes(10), Status = AuthStatus.Waiting
            };
            Codes[c.Uid] = c;
            return c;
        }

        public static string QrText(Code c)
        {
            byte[] domain = Encoding.UTF8.GetBytes(c.Application);
            return Convert.ToBase64String(new[] { (byte)c.Level, (byte)domain.Length }.Concat(domain).Concat(c.Bytes).ToArray());
        }

        public static SolleTecInfo Info(Code c) => new SolleTecInfo
        {
            ApplicationId = c.Application, ApplicationName = c.Application, AppDescription = c.Application, UserName = c.User,
            QrType = c.Type, Message = c.Message, ClientIp = c.ClientIp, ServerIp = c.ServerIp, ClientBrowser = c.ClientBrowser,
            Domain = c.Application, QrSecLevel = c.Level, Amount = c.Amount, EnoteId = c.EnoteId
        };

        public static SolleTecCode CodeInfo(Code c) => new SolleTecCode
        {
            QrCodePath = "/Codes/" + c.Uid, uid = c.Uid, ClientIp = c.ClientIp, ClientBrowser = c.ClientBrowser,
            ServerIp = c.ServerIp, Domain = c.Application
        };

        /// <summary>A new device ID in Base32 (RFC 4648, 16 characters), derived from the share: its SHA-256, first 10 bytes.</summary>
        public static string DeviceId(byte[] share) => Base32.Rfc4648.Encode(SHA256.HashData(share).AsSpan(0, 10), false);

        /// <summary>Two 2-out-of-2 visual-cryptography shares of the picture (binarized at its mean brightness,
        /// each pixel a 2x2 block of two black and two white subpixels; stacked, black pixels come out all black),
        /// saved as NAME.bmp in the shares folder. Answers the two names.</summary>
        public string[] Split(byte[] picture)
        {
            using var decoded = SKBitmap.Decode(picture) ?? throw new InvalidDataException("not a picture");
            float scale = Math.Min(1f, 400f / Math.Max(decoded.Width, decoded.Height));
            using var bmp = scale < 1 ? decoded.Resize(new SKImageInfo((int)(decoded.Width * scale), (int)(decoded.Height * scale)),
                                                       new SKSamplingOptions(SKFilterMode.Linear)) : decoded.Copy();
            int w = bmp.Width, h = bmp.Height;
            var light = new double[w, h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    var p = bmp.GetPixel(x, y);  // transparent counts as white paper
                    light[x, y] = (0.299 * p.Red + 0.587 * p.Green + 0.114 * p.Blue) * p.Alpha / 255 + (255 - p.Alpha);
                }
            double mean = light.Cast<double>().Average();
            int[] patterns = { 0b0011, 0b0101, 0b0110, 0b1001, 0b1010, 0b1100 };
            var one = new bool[2 * w, 2 * h];
            var two = new bool[2 * w, 2 * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int a = patterns[RandomNumberGenerator.GetInt32(6)];
                    int b = light[x, y] < mean ? ~a & 0xF : a;
                    for (int k = 0; k < 4; k++)
                    {
                        one[2 * x + k % 2, 2 * y + k / 2] = (a >> k & 1) == 1;
                        two[2 * x + k % 2, 2 * y + k / 2] = (b >> k & 1) == 1;
                    }
                }
            var names = new[] { Guid.NewGuid().ToString("N"), Guid.NewGuid().ToString("N") };
            File.WriteAllBytes(Path.Combine(SharesDir, names[0] + ".bmp"), Bmp(one));
            File.WriteAllBytes(Path.Combine(SharesDir, names[1] + ".bmp"), Bmp(two));
            return names;
        }

        /// <summary>A 1-bit BMP (palette: 0 white, 1 black), rows bottom-up.</summary>
        static byte[] Bmp(bool[,] black)
        {
            int w = black.GetLength(0), h = black.GetLength(1), row = (w + 31) / 32 * 4;
            using var ms = new MemoryStream();
            using var o = new BinaryWriter(ms);
            o.Write((byte)'B'); o.Write((byte)'M'); o.Write(62 + row * h); o.Write(0); o.Write(62);
            o.Write(40); o.Write(w); o.Write(h); o.Write((short)1); o.Write((short)1); o.Write(0); o.Write(row * h);
            o.Write(2835); o.Write(2835); o.Write(2); o.Write(2);
            o.Write(0x00FFFFFF); o.Write(0x00000000);
            for (int y = h - 1; y >= 0; y--)
            {
                var bits = new byte[row];
                for (int x = 0; x < w; x++)
                    if (black[x, y]) bits[x / 8] |= (byte)(0x80 >> (x % 8));
                o.Write(bits);
            }
            o.Flush();
            return ms.ToArray();
        }
    }
}
