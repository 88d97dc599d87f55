/*
 * Renders SVG markup into System.Drawing bitmaps. It first rewrites the parsed document's viewBox
 * and the scale transform on its first g element to fit the target size, then lets a Windows Forms
 * WebBrowser draw the page into a bitmap. File-based calls go through two cache levels. The first
 * is an in-memory dictionary keyed by the cache file path. The second is PNG files on disk that
 * carry a hex SHA-1 in a tEXt chunk named hash, which is checked before a file is reused. Size and
 * scale become part of the key with two decimals, so each size and scale pair of one file is
 * cached on its own. Rendering waits up to five seconds for the browser and yields null if it does
 * not finish.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Windows.Media.Imaging;
using System.Threading.Tasks;
using System.Globalization;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class SVG
    {
        /// <summary>
        /// Holds file renders keyed by their on-disk cache path, as built by GetCacheFilePath,
        /// while ToBitmapFromSvg looks entries up by a hex hash instead; Cache and TryGetFromCache
        /// take this object's lock.
        /// </summary>
        private static Dictionary<string, Bitmap> s_imageCache = new Dictionary<string, Bitmap>();
        private const string viewBox = "viewBox";
        private const string transform = "transform";
        /// <summary>
        /// Includes the opening bracket, so its Length is the distance from the s of scale to the
        /// first number; in the public overloads a parameter named scale hides this constant.
        /// </summary>
        private const string scale = "scale(";

        /// <summary>
        /// Converts SVG file to Bitmap
        /// </summary>
        /// <param name="file">SVG file</param>
        /// <param name="size">Target size</param>
        /// <param name="scale">Scale factor</param>
        public static async Task<Bitmap> ToBitmapFromFile(string file, Size size, SizeF scale)
        {
            return await GetBitmapFromFile(file, size, scale);
        }

        /// <summary>
        /// Converts SVG file to Bitmap
        /// </summary>
        /// <param name="file">SVG file</param>
        /// <param name="scale">Scale factor</param>
        public static async Task<Bitmap> ToBitmapFromFile(string file, SizeF scale)
        {
            // Size.Empty makes GetBitmap derive the pixel size from the viewBox times scale, e.g.
            // a 24x24 viewBox with scale (2, 2) gives a 48x48 bitmap.
            return await GetBitmapFromFile(file, Size.Empty, scale);
        }

        /// <summary>
        /// Converts SVG file to Bitmap
        /// </summary>
        /// <param name="file">SVG file</param>
        /// <param name="size">Target size</param>
        public static async Task<Bitmap> ToBitmapFromFile(string file, Size size)
        {
            // A scale of 1 here does not limit the result, because GetBitmap recomputes the scale
            // from size and the viewBox.
            return await GetBitmapFromFile(file, size, new SizeF(1, 1));
        }

        /// <summary>
        /// Converts SVG XML to Bitmap
        /// </summary>
        /// <param name="svg">SVG content</param>
        /// <param name="scale">Scale factor</param>
        public static async Task<Bitmap> ToBitmap(string svg, SizeF scale)
        {
            // Markup renders skip the disk cache entirely; see ToBitmapFromSvg.
            return await ToBitmapFromSvg(svg, Size.Empty, scale);
        }

        /// <summary>
        /// Converts SVG XML to Bitmap
        /// </summary>
        /// <param name="svg">SVG content</param>
        /// <param name="size">Target size</param>
        public static async Task<Bitmap> ToBitmap(string svg, Size size)
        {
            return await ToBitmapFromSvg(svg, size, new SizeF(1, 1));
        }

        /// <summary>
        /// Splits the attribute on single spaces and parses each piece with invariant culture,
        /// turning unparsable pieces into 0; succeeds only with exactly four values, e.g. "0 0 24
        /// 24" gives [0, 0, 24, 24], and without the attribute vba is an empty list.
        /// </summary>
        private static bool TryGetViewBox(XmlElement element, out List<float> vba)
        {
            vba = new List<float>();
            if (!element.HasAttribute(viewBox))
            {
                return false;
            }

            var vb = element.GetAttribute(viewBox);
            vba = vb.Split(' ').Select(x =>
            {
                float f;
                var success = float.TryParse(x, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out f);
                return success ? f : 0;
            }).ToList();

            return vba.Count == 4;
        }

        /// <summary>
        /// Finds the first "scale(" and parses the space-separated numbers up to the next ")";
        /// start is the index after "scale(" and end the index of ")", e.g. "scale(2 2)" gives (2,
        /// 2), start 6, end 9. No transform or no scale returns false with (1, 1), and a missing
        /// ")" throws.
        /// </summary>
        private static bool TryGetScale(string transformAttribute, out SizeF scaleValue, out int start, out int end)
        {
            scaleValue = new SizeF(1, 1);
            start = -1;
            end = -1;

            if (string.IsNullOrEmpty(transformAttribute))
            {
                return false;
            }

            var scaleStart = transformAttribute.IndexOf(scale);
            if (scaleStart == -1)
            {
                return false;
            }

            start = scaleStart + scale.Length;
            end = transformAttribute.IndexOf(")", start);
            // start will be scale +  offset

            if (end != -1)
            {
                var result = transformAttribute.Substring(start, end - start).Split(' ').Select(x =>
                {
                    float f;
                    var success = float.TryParse(x, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out f);
                    return success ? f : 0;
                }).ToList();
                scaleValue = result.Count >= 2 ? new SizeF(result[0], result[1]) : scaleValue;
                return result.Count == 2;
            }
            else
            {
                throw new InvalidOperationException("Scale has no closing bracket");
            }
        }

        /// <summary>
        /// The name is relative to the configuration XML folder; a missing file throws from
        /// File.ReadAllText.
        /// </summary>
        private static string LoadXML(string file)
        {
            return File.ReadAllText(ConfigXmlCollectionFactory.ConfigXmlCollection.ConfigXmlPath + @"/" + file);
        }

        /// <summary>
        /// Forward slashes become underscores so nested names land flat in the cache folder, e.g.
        /// "icons/cam.svg" at 32x32 and scale 1 becomes icons_cam.svg_32.00x32.00_1.00x1.00.png
        /// under Config.GetBitmapCachePath().
        /// </summary>
        private static string GetCacheFilePath(string fileName, string sizeKey, string scaleKey)
        {
            fileName = fileName.Replace("/", "_");
            return $@"{Config.GetBitmapCachePath()}\{fileName}_{sizeKey}_{scaleKey}.png";
        }

        /// <summary>
        /// Stores the bitmap in memory and as a PNG file whose tEXt chunk named hash holds the hex
        /// form of hash, which TryGetFromCache compares before reusing the file; all of it runs
        /// under the cache lock, so a lookup in this process never sees a half-written file.
        /// </summary>
        private static void Cache(Bitmap bitmap, byte[] hash, string fileName, string sizeKey = "", string scaleKey = "")
        {
            lock (s_imageCache)
            {
                var cachePath = GetCacheFilePath(fileName, sizeKey, scaleKey);
                // Add would throw on an existing key, so a repeated render replaces the older
                // entry.
                if (s_imageCache.ContainsKey(cachePath))
                {
                    s_imageCache[cachePath] = bitmap;
                }
                else
                {
                    s_imageCache.Add(cachePath, bitmap);
                }
                // Taken from the full cache path, so a name that still contains a backslash also
                // gets its subfolder created.
                var cacheDir = Path.GetDirectoryName(cachePath);
                if (!Directory.Exists(cacheDir))
                {
                    Directory.CreateDirectory(cacheDir);
                }

                // The hash goes in through WPF: the bitmap is saved to an in-memory PNG and
                // decoded, the frame's metadata is cloned into a writable copy with the hash set,
                // and the frame is re-encoded to disk with that metadata.
                using (Stream stream = new MemoryStream())
                {
                    bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                    stream.Position = 0;

                    var frame = new PngBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default).Frames.FirstOrDefault();
                    var metadata = (BitmapMetadata)frame.Metadata.Clone();
                    metadata.SetQuery("/tEXt/{str=hash}", ToHexString(hash));

                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(frame, frame.Thumbnail, metadata, frame.ColorContexts));

                    // FileMode.Create replaces an older cache file for the same key.
                    using (var fileStream = File.Open(cachePath, FileMode.Create, FileAccess.ReadWrite))
                    {
                        encoder.Save(fileStream);
                    }
                }
            }
        }

        /// <summary>
        /// A memory hit returns at once without a hash check; a disk file is used only when its
        /// hash chunk equals hash exactly (both are lowercase hex), otherwise result stays null and
        /// false makes the caller render again.
        /// </summary>
        private static bool TryGetFromCache(out Bitmap result, string hash, string fileName, string sizeKey = "", string scaleKey = "")
        {
            result = null;

            lock (s_imageCache)
            {
                var cachePath = GetCacheFilePath(fileName, sizeKey, scaleKey);
                if (s_imageCache.TryGetValue(cachePath, out result))
                {
                    return true;
                }

                if (File.Exists(cachePath))
                {
                    using (Stream stream = new FileStream(cachePath, FileMode.Open, FileAccess.ReadWrite))
                    {
                        var frame = new PngBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default).Frames.FirstOrDefault();
                        var metadata = frame.Metadata as BitmapMetadata;
                        if (metadata != null)
                        {
                            var hashMeta = metadata.GetQuery("/tEXt/{str=hash}")?.ToString();
                            if (!string.IsNullOrEmpty(hashMeta) && hashMeta.Equals(hash))
                            {
                                // The decoder has already read the stream, so it is rewound before
                                // System.Drawing loads the same PNG.
                                stream.Position = 0;
                                using (var loaded = new Bitmap(stream))
                                {
                                    result = new Bitmap(loaded);
                                }
                            }
                        }
                    }
                }
            }
            return result != null;
        }

        /// <summary>
        /// SHA-1 over the UTF-8 bytes yields 20 bytes, which ToHexString turns into 40 hex
        /// characters.
        /// </summary>
        private static byte[] GetHash(string svg)
        {
            byte[] hash = null;
            using (var sha1 = SHA1.Create())
            {
                hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(svg));
                sha1.Clear();
            }
            return hash;
        }

        /// <summary>
        /// Uses two decimals in invariant culture, e.g. (32, 32) gives "32.00x32.00" and Size.Empty
        /// gives "0.00x0.00", so empty-size and explicit-size calls are cached separately.
        /// </summary>
        private static string GetKey(SizeF size)
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:f2}x{1:f2}", size.Width, size.Height);
        }

        /// <summary>
        /// Checks both cache levels before reading the file; only a non-null render is cached, so a
        /// timed-out render is tried again on the next call.
        /// </summary>
        private static async Task<Bitmap> GetBitmapFromFile(string file, Size size, SizeF scale)
        {
            Bitmap result = null;
            var svg = LoadXML(file);
            if (TryGetFromCache(out result, ToHexString(GetHash(svg)), file, GetKey(size), GetKey(scale)))
            {
                return result;
            }
            else
            {
                result = await GetBitmap(svg, size, scale);
                if (result != null)
                {
                    Cache(result, GetHash(svg), file, GetKey(size), GetKey(scale));
                }
            }
            return result;
        }

        /// <summary>
        /// Writes two lowercase hex digits per byte, e.g. {0x0a, 0xff} gives "0aff".
        /// </summary>
        private static string ToHexString(byte[] input)
        {
            var sb = new StringBuilder();
            foreach (var b in input)
            {
                sb.AppendFormat("{0:x2}", b);
            }
            return sb.ToString();
        }

        
        /// <summary>
        /// Looks only in the in-memory dictionary, here keyed by the hex SHA-1 of the markup, and
        /// otherwise renders.
        /// </summary>
        private static async Task<Bitmap> ToBitmapFromSvg(string svg, Size size, SizeF scale)
        {
            var hash = ToHexString(GetHash(svg));
            Bitmap result = null;
            if (s_imageCache.TryGetValue(hash, out result))
            {
                return result;
            }
            result = await GetBitmap(svg, size, scale);
            return result;
        }


        /// <summary>
        /// Rewrites the parsed SVG so it draws at targetSize, then renders it in a WebBrowser;
        /// malformed markup is swallowed by the empty catch and leaves the document empty.
        /// </summary>
        private static async Task<Bitmap> GetBitmap(string _svg, Size targetSize, SizeF targetScale)
        {
            var xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.LoadXml(_svg);
            }
            catch
            {
            }
            var svgNodes = xmlDoc.GetElementsByTagName("svg");
            if (svgNodes.Count > 0)
            {
                if (svgNodes[0] is XmlElement svgNode)
                {
                    // Example: viewBox "0 0 24 24" with an empty targetSize and scale (2, 2) gives
                    // targetSize 48x48, targetScale (2, 2) and viewBox "0 0 48 48"; with
                    // targetSize 32x32 the scale becomes 32/24 ≈ 1.333 and the viewBox "0 0 32
                    // 32".
                    if (TryGetViewBox(svgNode, out var vba))
                    {
                        var width = vba[2];
                        var height = vba[3];

                        if (targetSize.IsEmpty)
                        {
                            targetSize = new Size((int)(width * targetScale.Width), (int)(height * targetScale.Height));
                        }

                        // The scale is always recomputed from the final pixel size, so an explicit
                        // size overrides the scale passed in; a zero extent keeps 1 so nothing is
                        // divided by zero.
                        targetScale = new SizeF(width != 0 ? targetSize.Width / width : 1, height != 0 ? targetSize.Height / height : 1);

                        vba[0] *= targetScale.Width;
                        vba[2] *= targetScale.Width;
                        vba[1] *= targetScale.Height;
                        vba[3] *= targetScale.Height;

                        svgNode.SetAttribute(viewBox, string.Join(" ", vba.Select(x => x.ToString(System.Globalization.CultureInfo.InvariantCulture))));
                    }
                    else
                    {
                        // Without a viewBox there is nothing to derive a size from, so the caller
                        // must pass one, and targetScale stays as given.
                        if (targetSize == System.Drawing.Size.Empty)
                        {
                            throw new Exception("Size not defined in SVG and as method param");
                        }
                        svgNode.SetAttribute(viewBox, $"0 0 {targetSize.Width} {targetSize.Height}");
                    }
                }
            }

            // Only the first g element in the whole document receives the scale transform.
            var gNodes = xmlDoc.GetElementsByTagName("g");
            var g = gNodes.Count > 0 ? gNodes[0] as XmlElement : null;
            var newTransform = string.Empty;
            if (g == null && svgNodes.Count > 0)
            {
                // No G provided, we must create one
                // w3m.svg didn't have G node
                g = xmlDoc.CreateElement("g", svgNodes[0].NamespaceURI);
                // ToList takes a snapshot first, because AppendChild moves each node out of the
                // live ChildNodes list that would otherwise be enumerated.
                foreach (XmlNode child in svgNodes[0].ChildNodes.Cast<XmlNode>().ToList())
                {
                    g.AppendChild(child);
                }
                svgNodes[0].AppendChild(g);
            }
            if (g != null && g.HasAttribute(transform))
            {
                var currentTransform = g.GetAttribute(transform);// scale(2 2)
                SizeF ss;
                int start, end;
                // An existing scale is multiplied into the new one and its scale(...) text
                // removed, so one combined scale remains after any other transforms, e.g. scale(2
                // 2) with targetScale 1.5 becomes scale(3 3).
                if (TryGetScale(currentTransform, out ss, out start, out end))
                {
                    targetScale.Width *= ss.Width;
                    targetScale.Height *= ss.Height;
                    // Here scale is the "scale(" constant, so this moves start back from the first
                    // number to the s, and Remove cuts through the closing bracket at end.
                    start -= scale.Length;
                    currentTransform = currentTransform.Remove(start, end + 1 - start);
                }
                if (currentTransform.Length > 0)
                {
                    newTransform = currentTransform + " ";
                }
                newTransform += string.Format(System.Globalization.CultureInfo.InvariantCulture, "scale({0} {1})", targetScale.Width, targetScale.Height);
            }
            else if (targetScale.Width != 1 || targetScale.Height != 1)
            {
                // Without a transform attribute, one is added only when the scale differs from 1.
                newTransform = string.Format(System.Globalization.CultureInfo.InvariantCulture, "scale({0} {1})", targetScale.Width, targetScale.Height);
            }

            if (newTransform.Length > 0)
            {
                if (g != null)
                {
                    g.SetAttribute(transform, newTransform);
                }
            }

            // Starts at 0 with a maximum of 1; the completion handler releases it once, and its
            // CurrentCount check avoids a SemaphoreFullException on a second release.
            var semaphore = new SemaphoreSlim(0, 1);
            var web = new WebBrowser();

            WebBrowserDocumentCompletedEventHandler done = null;

            Bitmap bitmap = null;

            // Unsubscribes itself so later completion events do not redraw; it sizes the control
            // to targetSize and turns scroll bars off before DrawToBitmap copies the rendered
            // page.
            done = (o, a) =>
            {
                web.DocumentCompleted -= done;
                web.Size = new System.Drawing.Size(targetSize.Width, targetSize.Height);
                web.ScrollBarsEnabled = false;
                bitmap = new System.Drawing.Bitmap(web.Width, web.Height);
                var rect = new Rectangle(new System.Drawing.Point(0, 0), web.Size);
                web.DrawToBitmap(bitmap, rect);
                if (semaphore.CurrentCount == 0)
                {
                    semaphore.Release();
                }
            };

            web.DocumentCompleted += done;
            var htmlSb = new StringBuilder();
            htmlSb.AppendLine(@"<?xml version=""1.0"" standalone=""yes""?>");
            htmlSb.AppendLine(@"<!DOCTYPE svg PUBLIC "" -//W3C//DTD SVG 1.1//EN"" ""http://www.w3.org/Graphics/SVG/1.1/DTD/svg11.dtd"">");
            htmlSb.Append(xmlDoc.OuterXml);
            // Setting DocumentText starts the load, and DocumentCompleted is raised through the
            // Windows Forms message loop, so this must run on an STA thread that pumps messages.
            web.DocumentText = htmlSb.ToString();

            try
            {
                // WaitAsync returns false after 5 seconds without completion; bitmap is then still
                // null and is returned as null.
                await semaphore.WaitAsync(5000);
            }
            catch
            {
            }

            web.DocumentCompleted -= done;
            web.Dispose();
            return bitmap;
        }
    }
}
