/*
 * Copies the HTML resources listed in the streaming-assets file html.txt into an HTML folder under
 * Unity's temporary cache, then lets a WebView load pages from that folder. The static constructor
 * forces a full copy the first time the class is used. Every other entry point copies again only
 * when the folder is missing. HTML strings are written to a randomly named .html file there and
 * loaded by URL.
 */
using System;
using System.IO;
using UnityEngine;

namespace Evrerel.Interface
{
    public static class LocalHtmlWebViewExtensions
    {
        static LocalHtmlWebViewExtensions()
        {
            // Passing true refreshes files already in the cache, not just missing ones.
            PrepareLocalHtmlData(true);
        }

        public static string LocalHtmlPath(this WebView webView)
        {
            // The WebView argument is ignored, which is why callers pass null.
            return Path.Combine(Application.temporaryCachePath, "HTML");
        }

        public static string LocalHtmlUrl(this WebView webView)
        {
            return new Uri(LocalHtmlPath(null)).AbsoluteUri;
        }

        public static bool LoadLocalURL(this WebView webView, string url)
        {
            PrepareLocalHtmlData(false);
            return webView.LoadURL(url);
        }

        public static bool LoadHtmlStringWithLocalHtmlResources(this WebView webView, string htmlString)
        {
            bool result = true;
            PrepareLocalHtmlData(false);

            // A random name such as abc12def.xyz becomes abc12def.html.
            string localFileName = Path.ChangeExtension(Path.GetRandomFileName(), "html");
            string localPath = LocalHtmlPath(null);
            string localFile = Path.Combine(localPath, localFileName);
            try
            {
                Utils.WriteAllText(localFile, htmlString);
            }
            catch
            {
                // A write failure returns false without attempting a load.
                result = false;
            }
            if (result)
            {
                string localUrl = LocalHtmlUrl(null);
                string url = Path.Combine(localUrl, localFileName);
                result = webView.LoadURL(url);
                // tmpPath is recorded even if LoadURL returned false.
                webView.tmpPath = localFile;
            }

            return result;
        }

        public static string ReadTextLocalHtmlResource(this WebView webView, string path)
        {
            PrepareLocalHtmlData(false);
            string text = null;
            try
            {
                text = Utils.ReadAllText(path);
            }
            catch
            {
            }
            // Stays null if the read throws.
            return text;
        }

        private static void PrepareLocalHtmlData(bool force)
        {
            string path = LocalHtmlPath(null);
            if (!force)
            {
                if (Directory.Exists(path))
                {
                    return;
                }
            }

            Directory.CreateDirectory(path);
            string indexText = Utils.LoadTextFromStreamingAssets(Path.Combine(Application.streamingAssetsPath, "html.txt"));
            // One entry per line; blank lines, including one after a trailing newline, are
            // skipped.
            string[] indexArray = indexText.Split('\n');
            foreach (string name in indexArray)
            {
                if (string.IsNullOrEmpty(name))
                {
                    continue;
                }
                string source = Path.Combine(Path.Combine(Application.streamingAssetsPath, "HTML"), name);
                string target = Path.Combine(path, name);
                string directory = Path.GetDirectoryName(target);
                if (!string.IsNullOrEmpty(directory))
                {
                    // Creates subfolders for nested entries such as css/site.css.
                    Directory.CreateDirectory(directory);
                }
                File.WriteAllBytes(target, Utils.LoadBinaryFromStreamingAssets(source));
            }
        }
    }
}
