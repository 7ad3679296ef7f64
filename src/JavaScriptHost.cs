using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Mail;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.ClearScript.V8;
using System.Reflection;
using System.Security.Cryptography;
using nFExtensionAPI;

public class JavaScriptHost : IDisposable
    {
        private readonly V8ScriptEngine engine;
        private readonly Dictionary<string, string> macros;

        public JavaScriptHost()
        {
            engine = new V8ScriptEngine();

            // Add the types of all loaded assemblies
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            // Only assemblies already loaded when the host is constructed are exposed; ones loaded
            // later get no script name.
            foreach (var assembly in assemblies)
            {
                var types = assembly.GetTypes();
                foreach (var type in types)
                {
                    // The last registration of a name wins, so these run first and the named
                    // types below take their names back from loaded types of the same short name.
                    engine.AddHostType(type.Name, type);
                }
            }
            
            // Add host types
            engine.AddHostType("MessageBox", typeof(MessageBox));
            engine.AddHostType("Console", typeof(Console));
            engine.AddHostType("nFinance", typeof(ExtensionAPI));
            engine.AddHostType("DateTime", typeof(DateTime));
            engine.AddHostType("Guid", typeof(Guid));
            engine.AddHostType("Math", typeof(Math));
            engine.AddHostType("Random", typeof(Random));
            engine.AddHostType("Regex", typeof(Regex));
            engine.AddHostType("SHA1", typeof(SHA1));
            engine.AddHostType("SHA256", typeof(SHA256));
            engine.AddHostType("SHA512", typeof(SHA512));
            engine.AddHostType("MD5", typeof(MD5));
            engine.AddHostType("HMACSHA256", typeof(HMACSHA256));
            engine.AddHostType("HMACSHA512", typeof(HMACSHA512));
            engine.AddHostType("Convert", typeof(Convert));
            engine.AddHostType("Encoding", typeof(Encoding));
            engine.AddHostType("StringBuilder", typeof(StringBuilder));
            engine.AddHostType("StringSplitOptions", typeof(StringSplitOptions));
            engine.AddHostType("RegexOptions", typeof(RegexOptions));
            engine.AddHostType("Uri", typeof(Uri));
            engine.AddHostType("UriKind", typeof(UriKind));
            engine.AddHostType("UriBuilder", typeof(UriBuilder));
            engine.AddHostType("Path", typeof(System.IO.Path));
            engine.AddHostType("File", typeof(System.IO.File));
            engine.AddHostType("Directory", typeof(Directory));
            engine.AddHostType("Environment", typeof(Environment));

            macros = new Dictionary<string, string>();

            // Networking and Internet
            engine.AddHostType("WebClient", typeof(System.Net.WebClient));
            engine.AddHostType("HttpClient", typeof(System.Net.Http.HttpClient));
            engine.AddHostType("HttpContent", typeof(HttpContent));
            engine.AddHostType("HttpMethod", typeof(System.Net.Http.HttpMethod));
            engine.AddHostType("HttpStatusCode", typeof(HttpStatusCode));
            engine.AddHostType("HttpRequestHeaders", typeof(HttpRequestHeaders));
            engine.AddHostType("HttpResponseHeaders", typeof(HttpResponseHeaders));
            engine.AddHostType("MailMessage", typeof(MailMessage));
            engine.AddHostType("SmtpClient", typeof(SmtpClient));
            engine.AddHostType("Attachment", typeof(Attachment));
            engine.AddHostType("AlternateView", typeof(AlternateView));
            engine.AddHostType("LinkedResource", typeof(LinkedResource));
            engine.AddHostType("MailAddress", typeof(MailAddress));

            engine.AddHostType("Forms", typeof(FormsAPI));
        }

        public object ExecuteScript(string script)
        {
            // Preprocess the script to handle #define macros
            string preProcessedScript = PreprocessScript(script);
            // Evaluate returns the value of the script's last expression.
            return engine.Evaluate(preProcessedScript);
        }

        private string PreprocessScript(string script)
        {
            // Regular expression to find #define macros
            var macroPattern = @"^\s*#define\s+(\w+)\s+(.*?)\r?$";
            // Multiline makes ^ and $ match at each line, so a definition must sit on its own
            // line. The value is the rest of that line, less the '\r' of a CRLF file.
            var matches = Regex.Matches(script, macroPattern, RegexOptions.Multiline);
            string resultScript = script;

            foreach (Match match in matches)
            {
                var macroName = match.Groups[1].Value;
                var macroValue = match.Groups[2].Value;
                // The dictionary is a field, so definitions persist across ExecuteScript calls,
                // and a later #define of the same name overwrites the earlier value.
                macros[macroName] = macroValue;
                
                // Remove the macro definition from the script
                resultScript = resultScript.Replace(match.Value, String.Empty);
            }

            // Replace macro references within the script
            foreach (var macro in macros)
            {
                // Word boundaries limit replacement to whole words. With "#define MAX 10", "MAX"
                // becomes "10" but "MAXIMUM" is unchanged. Replacements run one macro at a time,
                // so a value that contains another macro's name may be expanded again.
                var macroReferencePattern = @"\b" + macro.Key + @"\b";
                // An evaluator inserts the value as it is; as a replacement string '$' would be read
                // as a substitution.
                resultScript = Regex.Replace(resultScript, macroReferencePattern, m => macro.Value);
            }

            return resultScript;
        }

        // Releases the native V8 engine.
        public void Dispose()
        {
            engine.Dispose();
        }

    }
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: jsHost.exe <script-file>");
                return;
            }

            using (var host = new JavaScriptHost())
            {
                // The whole file is read into memory and passed as a single script.
                string script = File.ReadAllText(args[0]);

                host.ExecuteScript(script);
            }
        }
    }
