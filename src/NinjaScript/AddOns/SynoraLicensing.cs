/*
 * Keeps a licence key and a signed token for this computer, gets them from a licence server and
 * checks them offline. Init loads both from licence.dat and starts a timer whose Refresh re-checks
 * the key every six hours, while Activate and Deactivate are the user-driven paths. Each server
 * call goes through Post, which walks the API list. Each token that comes back passes ReadToken,
 * which sets plan and expires only when the signature, key and machine id all match. IsLicensed
 * reads those fields under the sync lock, and Changed fires after Activate and Deactivate, and
 * after a Refresh that flips the answer.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using NinjaTrader.Core;

namespace NinjaTrader.NinjaScript.AddOns
{
    // Synora licence client. Talks to the Synora Pro API, keeps the licence
    // fresh, and verifies the signature offline. v1.3.7.
    public static class SynoraLicensing
    {
        // Primary first, backup second. SYNORA_API, when set, replaces both with its
        // comma-separated base addresses, in that order.
        private static readonly string[] Apis = !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SYNORA_API"))
            ? Environment.GetEnvironmentVariable("SYNORA_API").Split(',')
            : new[]
        {
            "https://api.synora.example",
            "https://synora-api.backup.example"
        };
        /// <summary>
        /// Index into Apis of the server that last answered; Post starts there, so once the primary
        /// has failed, later calls try the backup first.
        /// </summary>
        private static int apiIndex;
        /// <summary>
        /// Public half only, used by VerifySignature to check tokens without going online.
        /// </summary>
        private const string PublicKeyXml = "<RSAKeyValue><Modulus>0kYR0mGQmyt1/gdeyAtt7vpRXRpebOB2bdPcWDe3IUHFUxFub2ejcDSqNw0TUf/TYB+U0c7++IP07pihQOXIjWwSrzyoW/xDv7n1Nwc2SAj17/17NVLVolc4k88131vOqaOHKNVrGc77ZkKHtgeTFqBu8sBwSU83VsDETUkSm1pyq3/BjszX8gx6DuZMo0f2DSfN6WacCX1x+Lov9T23Lai3XSl6rpLjc5NmYPEX416YbxTf/yVZLAokilKpAhBtt7rLp7x7wwowj3m5z5fjUfitK7zjQMfUo7/5aX/GO+LUtTYv4l+ENEuAuZvzzQzPjcPtuLQl/5zIcUwp4815kw==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        /// <summary>
        /// Writes to key, token, plan, expires and lastMessage happen under this lock, since
        /// Refresh runs on the timer thread while Activate and Deactivate are called from the UI.
        /// </summary>
        private static readonly object sync = new object();
        private static string key = "";
        private static string token = "";
        private static string plan = "";
        /// <summary>
        /// Token expiry in Unix seconds, set by ReadToken only after every check passes; 0 means
        /// not licensed.
        /// </summary>
        private static long expires;
        private static string lastMessage = "";
        private static string folder;
        private static string filePath;
        private static bool initialised;
        /// <summary>
        /// Limits NoteSkippedFill's warning to one per unlicensed stretch; Activate clears it.
        /// </summary>
        private static bool skippedNoted;
        private static System.Threading.Timer timer;
        /// <summary>
        /// Cached result of MachineId, computed on first use.
        /// </summary>
        private static string machine;

        /// <summary>Raised on the timer thread when licensed or not-licensed
        /// changes. Subscribers must marshal to the UI thread themselves.</summary>
        public static event Action Changed;

        /// <summary>
        /// Only the first call counts; later calls return at once, even with another folder. The
        /// key and token are read and validated before the timer starts, so IsLicensed is already
        /// right at start-up. A missing or unreadable file leaves both empty.
        /// </summary>
        public static void Init(string synoraFolder)
        {
            lock (sync)
            {
                if (initialised)
                    return;
                initialised = true;
                folder = synoraFolder;
                filePath = Path.Combine(folder, "licence.dat");
                try
                {
                    if (File.Exists(filePath))
                    {
                        var lines = File.ReadAllLines(filePath);
                        if (lines.Length > 0)
                            key = lines[0].Trim();
                        if (lines.Length > 1)
                            token = lines[1].Trim();
                    }
                }
                catch
                {
                }
                ReadToken();
            }
            // First Refresh after 15 seconds, then every 6 hours; holding the timer in a static
            // field keeps it from being collected.
            timer = new System.Threading.Timer(
                delegate(object st) { Refresh(); },
                null,
                TimeSpan.FromSeconds(15),
                TimeSpan.FromHours(6));
        }

        public static string Key { get { return key; } }

        public static string LastMessage { get { return lastMessage; } }

        public static bool IsLicensed
        {
            get
            {
                lock (sync)
                {
                    // Both conditions are needed. Example: exp 1000 with now 999 is licensed, but
                    // with now 1000 it is not.
                    return expires > NowUnix() && token.Length > 0;
                }
            }
        }

        public static string StatusText
        {
            get
            {
                // Checked in this order: active, no key, a refusal message saved by Refresh, then
                // the generic offline case.
                if (IsLicensed)
                    return "Active (" + PlanName(plan) + "). Last confirmed online; valid offline until "
                       + FromUnix(expires).ToLocalTime().ToString("yyyy-MM-dd HH:mm") + ".";
                if (key.Length == 0)
                    return "No licence key entered. Automatic logging is paused.";
                if (lastMessage.Length > 0)
                    return "Not active: " + lastMessage;
                return "Not active. Connect to the internet and open New > Synora Licence.";
            }
        }

        /// <summary>Called when a fill arrives but the licence check says no (at most once per run).</summary>
        public static void NoteSkippedFill()
        {
            if (skippedNoted)
                return;
            skippedNoted = true;
            GallaVik.Say("a fill was not saved because there is no active Pro licence. Control Center: New > Synora Licence.");
        }

        public static bool Activate(string newKey, out string message)
        {
            // Keys are compared trimmed and upper-case, and anything under 10 characters is
            // refused before any network call.
            string clean = (newKey ?? "").Trim().ToUpperInvariant();
            if (clean.Length < 10)
            {
                message = "Please paste your licence key (it starts with TRDJ-).";
                return false;
            }
            string response;
            if (!Post("/v1/activate", clean, out response))
            {
                message = "Could not reach the Synora licence server. Check your internet connection and try again.";
                return false;
            }
            // A reply without "ok":true falls through to the server's message below, and that
            // includes a 4xx body passed on by PostTo.
            if (JsonBool(response, "ok"))
            {
                string t = JsonString(response, "token");
                string k = clean;
                try
                {
                    // The key stored is the one inside the token's claims, because ReadToken
                    // rejects a token whose k differs from key. The pasted text stays as a
                    // fallback if the claims cannot be read.
                    byte[] payload0 = B64Url(t.Split('.')[0]);
                    string claims = Encoding.UTF8.GetString(payload0);
                    string k2 = JsonString(claims, "k");
                    if (k2.Length > 0)
                        k = k2;
                }
                catch
                {
                }
                lock (sync)
                {
                    key = k;
                    token = t;
                    ReadToken();
                    Save();
                    lastMessage = "";
                }
                // ReadToken has just run, so this fails when the signature, key or machine id did
                // not match, or when exp has already passed.
                if (!IsLicensed)
                {
                    message = "The licence server answered, but the reply could not be verified. Please email support@synora.example.";
                    return false;
                }
                // Re-arms NoteSkippedFill so that a later loss of the licence warns again.
                skippedNoted = false;
                // Missing counts read as 0, giving for example "0 of 0 computers".
                message = "Activated! Synora Pro is on for this computer ("
                    + JsonNumber(response, "computers") + " of " + JsonNumber(response, "max") + " computers in use).";
                GallaVik.Say("licence activated (" + PlanName(plan) + ").");
                RaiseChanged();
                return true;
            }
            // Prefers the server's own wording; an empty or missing message gets a generic one.
            message = JsonString(response, "message");
            if (message.Length == 0)
                message = "That key could not be activated.";
            return false;
        }

        public static bool Deactivate(out string message)
        {
            string k = key;
            if (k.Length == 0)
            {
                message = "There is no licence on this computer.";
                return false;
            }
            string response;
            // Local state is cleared whether or not the server was reached, so the computer is
            // freed here even when offline; only the wording of the message differs.
            bool reached = Post("/v1/deactivate", k, out response);
            lock (sync)
            {
                token = "";
                expires = 0;
                plan = "";
                key = "";
                Save();
            }
            RaiseChanged();
            message = reached
                ? "This computer has been deactivated. You can now use your key on another computer."
                : "Removed from this computer. (The licence server could not be reached; if your key says it is in use on 2 computers, email support@synora.example.)";
            GallaVik.Say("licence removed from this computer.");
            return true;
        }

        public static void Refresh()
        {
            // Runs on the timer thread and swallows every error so the timer keeps going.
            try
            {
                string k = key;
                if (k.Length == 0)
                    return;
                string response;
                if (!Post("/v1/check", k, out response))
                    return; // offline: keep the current licence
                // Captured before any change, so Changed fires only when the answer flips.
                bool wasLicensed = IsLicensed;
                if (JsonBool(response, "ok"))
                {
                    lock (sync)
                    {
                        // An ok reply replaces the token, and ReadToken then decides whether it is
                        // valid; an unverifiable token turns IsLicensed off without any error.
                        token = JsonString(response, "token");
                        ReadToken();
                        Save();
                        lastMessage = "";
                    }
                }
                else
                {
                    string err = JsonString(response, "error");
                    // Only these three refusals clear the token. The key is kept so that
                    // StatusText can show the server's message. Any other error leaves the licence
                    // as it was.
                    if (err == "inactive" || err == "not_found" || err == "not_activated")
                    {
                        lock (sync)
                        {
                            token = "";
                            expires = 0;
                            Save();
                            lastMessage = JsonString(response, "message");
                        }
                        GallaVik.Say("licence is not active: " + lastMessage);
                    }
                }
                if (wasLicensed != IsLicensed)
                    RaiseChanged();
            }
            catch
            {
            }
        }

        private static void RaiseChanged()
        {
            // Copied to a local so that a subscriber removed between the null check and the call
            // cannot leave it null; a subscriber's exception is swallowed.
            Action changed = Changed;
            if (changed != null)
            {
                try { changed(); } catch { }
            }
        }

        private static void Save()
        {
            try
            {
                // Nothing is written before Init sets the path. The two CRLF-ended lines are what
                // Init reads back as key and token.
                if (filePath != null)
                    File.WriteAllText(filePath, key + "\r\n" + token + "\r\n", Encoding.UTF8);
            }
            catch
            {
            }
        }

        // Validates the stored token: signature, this computer, this key.
        private static void ReadToken()
        {
            // Cleared first, so that every early return below leaves the licence off.
            expires = 0;
            plan = "";
            try
            {
                if (token.Length == 0)
                    return;
                // The expected form is two base64url parts joined by a dot: the claims first, then
                // the signature.
                string[] parts = token.Split('.');
                if (parts.Length != 2)
                    return;
                // The signature covers the claims' base64url text as sent, not the decoded JSON,
                // so the encoded ASCII bytes are what gets checked.
                byte[] data = Encoding.ASCII.GetBytes(parts[0]);
                byte[] sig = B64Url(parts[1]);
                if (!VerifySignature(data, sig))
                    return;
                string claims = Encoding.UTF8.GetString(B64Url(parts[0]));
                if (JsonString(claims, "k") != key)
                    return; // token for a different key
                if (JsonString(claims, "m") != MachineId())
                    return; // token for a different computer
                // Only at this point are plan and expiry trusted; a missing exp reads as 0 and
                // leaves the licence off.
                plan = JsonString(claims, "p");
                expires = JsonLong(claims, "exp");
            }
            catch
            {
                expires = 0;
            }
        }

        private static bool VerifySignature(byte[] data, byte[] sig)
        {
            try
            {
                // A false result from here is returned as it is; only an exception moves on to the
                // second provider below.
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.PersistKeyInCsp = false;
                    rsa.FromXmlString(PublicKeyXml);
                    return rsa.VerifyData(data, "SHA256", sig);
                }
            }
            catch
            {
            }
            try
            {
                var cspParameters = new CspParameters(24); // PROV_RSA_AES, SHA-2 capable
                using (var rsa = new RSACryptoServiceProvider(cspParameters))
                {
                    rsa.PersistKeyInCsp = false;
                    rsa.FromXmlString(PublicKeyXml);
                    return rsa.VerifyData(data, "SHA256", sig);
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>Stable 32-character hex id for this Windows install.</summary>
        public static string MachineId()
        {
            // Not locked, so two first callers may both compute it, but they get the same string.
            if (machine != null)
                return machine;
            string raw = "";
            try
            {
                // The 64-bit registry view is forced so that a 32-bit process reads the same value
                // as a 64-bit one.
                var baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(
                    Microsoft.Win32.RegistryHive.LocalMachine,
                    Microsoft.Win32.RegistryView.Registry64);
                using (baseKey)
                using (var crypto = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                {
                    if (crypto != null)
                        raw = Convert.ToString(crypto.GetValue("MachineGuid"));
                }
            }
            catch
            {
            }
            // Without the registry value, the id falls back to the computer and user name, so it
            // then differs for each Windows user.
            if (string.IsNullOrEmpty(raw))
                raw = Environment.MachineName + "|" + Environment.UserName;
            using (var sha = SHA256.Create())
            {
                // The "synora|" prefix means the id cannot be matched with plain hashes of
                // MachineGuid. Only the first 16 bytes are kept, which gives 32 hex characters.
                byte[] h = sha.ComputeHash(Encoding.UTF8.GetBytes("synora|" + raw));
                var sb = new StringBuilder();
                for (int i = 0; i < 16; i++)
                    sb.Append(h[i].ToString("x2"));
                machine = sb.ToString();
            }
            return machine;
        }

        // Tries each API until one answers. The first that responds becomes
        // the preferred one for the rest of this run.
        private static bool Post(string path, string k, out string response)
        {
            response = "";
            // Example with two APIs and apiIndex 1: index 1 is tried first, then (1+1)%2 = 0.
            for (int i = 0; i < Apis.Length; i++)
            {
                int idx = (apiIndex + i) % Apis.Length;
                if (PostTo(Apis[idx], path, k, out response))
                {
                    // Only a success moves the preference; a run where every server fails leaves
                    // apiIndex unchanged.
                    apiIndex = idx;
                    return true;
                }
            }
            return false;
        }

        private static bool PostTo(string api, string path, string k, out string response)
        {
            response = "";
            try
            {
                // ORed in so that protocols the host already enabled stay on while TLS 1.2 is
                // added.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                var req = (HttpWebRequest)WebRequest.Create(api + path);
                req.Method = "POST";
                req.ContentType = "application/json";
                req.UserAgent = "GallaVik/1.3.7";
                req.Timeout = 15000;
                // Clean keeps the key from breaking the hand-built JSON, and the machine id is hex
                // only.
                byte[] body = Encoding.UTF8.GetBytes(
                    "{\"key\":\"" + Clean(k) + "\",\"machine\":\"" + MachineId() + "\"}");
                req.ContentLength = body.Length;
                using (var stream = req.GetRequestStream())
                    stream.Write(body, 0, body.Length);
                using (var httpResponse = (HttpWebResponse)req.GetResponse())
                using (var reader = new StreamReader(httpResponse.GetResponseStream(), Encoding.UTF8))
                    response = reader.ReadToEnd();
                return true;
            }
            catch (WebException ex)
            {
                // 4xx answers still carry the server's JSON message. That is a
                // real answer, not a server problem, so there is nothing to
                // gain by trying the backup as well.
                try
                {
                    if (ex.Response != null)
                    {
                        using (var reader = new StreamReader(ex.Response.GetResponseStream(), Encoding.UTF8))
                            response = reader.ReadToEnd();
                    }
                    // An error body counts as an answer only when it looks like JSON. An empty
                    // body or an HTML error page returns false, so Post tries the next server.
                    return response.Length > 0 && response.TrimStart().StartsWith("{");
                }
                catch
                {
                    return false;
                }
            }
            catch
            {
                // Other failures, such as a malformed address taken from SYNORA_API, also count as
                // no answer.
                return false;
            }
        }

        private static string Clean(string s)
        {
            // Keeps letters, digits, hyphens and spaces; for example, a quote or backslash in a
            // pasted key is dropped.
            return Regex.Replace(s ?? "", @"[^A-Za-z0-9\- ]", "");
        }

        // ---- minimal JSON readers for our own known responses ----

        private static string JsonString(string json, string name)
        {
            // Takes the first "name":"..." anywhere in the text, nested or not, and allows escaped
            // quotes inside. A missing field or a non-string value gives an empty string.
            var m = Regex.Match(json ?? "", "\"" + name + "\"\\s*:\\s*\"((?:[^\"\\\\]|\\\\.)*)\"");
            if (!m.Success)
                return "";
            // Backslash escapes in the captured text are turned back into characters.
            return Regex.Unescape(m.Groups[1].Value);
        }

        private static bool JsonBool(string json, string name)
        {
            // Only a literal true counts; false, a missing field or the string "true" all give
            // false.
            return Regex.IsMatch(json ?? "", "\"" + name + "\"\\s*:\\s*true");
        }

        private static long JsonLong(string json, string name)
        {
            // Matches a leading run of digits, so a negative value gives 0 and 1.5 gives 1. A
            // number too long for long fails TryParse and also gives 0.
            var m = Regex.Match(json ?? "", "\"" + name + "\"\\s*:\\s*(\\d+)");
            long v;
            return m.Success && long.TryParse(m.Groups[1].Value, out v) ? v : 0;
        }

        private static string JsonNumber(string json, string name)
        {
            // Invariant culture keeps locale formatting out of the digits shown to the user.
            return JsonLong(json, name).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        private static byte[] B64Url(string s)
        {
            s = s.Replace('-', '+').Replace('_', '/');
            // Restores the padding that base64url drops, so a 43-character part gets one '=' to
            // reach 44. A remainder of 1 is not valid base64, so the decode throws, and
            // ReadToken's catch leaves expires at 0.
            switch (s.Length % 4)
            {
                case 2: s += "=="; break;
                case 3: s += "="; break;
            }
            return Convert.FromBase64String(s);
        }

        private static long NowUnix()
        {
            // Whole seconds since the Unix epoch, truncated, in the same unit as the token's exp.
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        private static DateTime FromUnix(long t)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(t);
        }

        public static string PlanName(string p)
        {
            // Any other plan, including an empty one, shows as plain Pro.
            if (p == "lifetime") return "Founding Member";
            if (p == "pro-yearly") return "Pro yearly";
            if (p == "pro-monthly") return "Pro monthly";
            return "Pro";
        }
    }
}
