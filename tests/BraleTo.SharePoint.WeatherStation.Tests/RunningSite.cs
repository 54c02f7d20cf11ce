namespace BraleTo.SharePoint.WeatherStation.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Web;
    using Xunit;

    /// <summary>
    /// The site started with the README's start command (stubs/start.sh) in a temporary folder, on
    /// the default port that the sample locations' feeds name; stopped when disposed.
    /// </summary>
    public sealed class RunningSite : IDisposable
    {
        public const string Url = "http://127.0.0.1:8080/";

        private readonly Process host;

        public RunningSite()
        {
            this.Root = Path.Combine(Path.GetTempPath(), "ccws-site-" + Guid.NewGuid().ToString("N"));
            var start = new ProcessStartInfo("bash", "\"" + Path.Combine(TestFarm.RepositoryRoot, "stubs", "start.sh") + "\"") { UseShellExecute = false };
            start.EnvironmentVariables["RUN_FOLDER"] = this.Root;
            this.host = Process.Start(start);
            WaitFor(() => new Browser().Get(string.Empty) != null, 300);
        }

        public string Root { get; private set; }

        public static void WaitFor(Func<bool> condition, int seconds)
        {
            for (var tries = 0; ; tries++)
            {
                try
                {
                    if (condition())
                    {
                        return;
                    }
                }
                catch (WebException)
                {
                }

                Assert.True(tries < seconds, "Timed out waiting for the site.");
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Activates the installer feature and waits for its timer job to copy the resources.
        /// </summary>
        public void InstallResources()
        {
            this.SetFeature(TestFarm.InstallerFeatureId, "Activate");
            WaitFor(() => new Browser().Get(string.Empty).Contains("The Weather Station feature is not activated on this site collection."), 30);
        }

        /// <summary>
        /// Presses Activate or Deactivate of a feature on the Site collection features page.
        /// </summary>
        public void SetFeature(Guid featureId, string action)
        {
            var page = new Browser().Post("_layouts/ManageFeatures.aspx", "FeatureId=" + featureId + "&Action=" + action);
            Assert.Contains("<p id=\"Message\">" + action + "d.</p>", page);
        }

        public void Dispose()
        {
            Process.Start("kill", "-TERM " + this.host.Id).WaitForExit();
            this.host.WaitForExit(30000);
            Directory.Delete(this.Root, true);
        }
    }

    /// <summary>
    /// A browser of the site: keeps its cookies, and posts a page's form back as a changed drop-down
    /// list does.
    /// </summary>
    public sealed class Browser
    {
        private readonly CookieContainer cookies = new CookieContainer();

        private readonly string language;

        public Browser(string language = "en-US")
        {
            this.language = language;
        }

        public string Get(string path)
        {
            return this.Send(path, null);
        }

        public string Post(string path, string form)
        {
            return this.Send(path, form);
        }

        /// <summary>
        /// Posts the page back with the drop-down list <paramref name="name"/> set to the option
        /// whose text is <paramref name="text"/>, the other lists keeping their selection.
        /// </summary>
        public string PostBack(string path, string page, string name, string text)
        {
            var fields = HiddenFields(page);
            foreach (Match list in Regex.Matches(page, "<select name=\"([^\"]+)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
            {
                var options = Regex.Matches(list.Groups[2].Value, "<option (selected=\"selected\" )?value=\"([^\"]*)\">([^<]*)</option>").Cast<Match>();
                var chosen = list.Groups[1].Value.EndsWith(name, StringComparison.Ordinal)
                    ? options.First(option => option.Groups[3].Value == text)
                    : options.FirstOrDefault(option => option.Groups[1].Success);
                if (chosen != null)
                {
                    fields[list.Groups[1].Value] = HttpUtility.HtmlDecode(chosen.Groups[2].Value);
                }

                if (list.Groups[1].Value.EndsWith(name, StringComparison.Ordinal))
                {
                    fields["__EVENTTARGET"] = list.Groups[1].Value;
                }
            }

            return this.Submit(path, fields);
        }

        /// <summary>
        /// Submits the page's form with the given fields (name, value, name, value, ...) filled in.
        /// </summary>
        public string Submit(string path, string page, params string[] values)
        {
            var fields = HiddenFields(page);
            for (var i = 0; i < values.Length; i += 2)
            {
                fields[values[i]] = values[i + 1];
            }

            return this.Submit(path, fields);
        }

        private static Dictionary<string, string> HiddenFields(string page)
        {
            return Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\"").Cast<Match>()
                .ToDictionary(hidden => hidden.Groups[1].Value, hidden => HttpUtility.HtmlDecode(hidden.Groups[2].Value));
        }

        private string Submit(string path, Dictionary<string, string> fields)
        {
            return this.Post(path, string.Join("&", fields.Select(field => field.Key + "=" + HttpUtility.UrlEncode(field.Value))));
        }

        private string Send(string path, string form)
        {
            var request = (HttpWebRequest)WebRequest.Create(RunningSite.Url + path);
            request.CookieContainer = this.cookies;
            request.Headers["Accept-Language"] = this.language;
            request.Timeout = 120000;
            if (form != null)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                var body = Encoding.UTF8.GetBytes(form);
                request.GetRequestStream().Write(body, 0, body.Length);
            }

            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
