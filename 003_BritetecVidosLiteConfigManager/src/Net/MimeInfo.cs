/*
 * Collects the Content-Disposition parameters and Content-Type parts for a multipart upload part
 * and renders each as one header value joined with "; ". Disposition entries map a key to a quoted
 * value, or to null for a bare token such as a disposition type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Britetec.VidosLite.ConfigManager.Net
{
  public class MimeInfo
  {
    private const string formatContentDisposition = "{0}=\"{1}\"";
    public string GetContentDispositions()
    {
      StringBuilder sb = new StringBuilder();
      foreach (var kvp in m_contentDisposition)
      {
        if (sb.Length > 0)
          sb.Append("; ");
        if (kvp.Value == null)
          sb.Append(kvp.Key);
        else
          sb.AppendFormat(formatContentDisposition, kvp.Key, kvp.Value);
      }
      return sb.ToString();
    }

    /// <summary>
    /// Returns key="value" only for a non-null value, so filename set to "a.bin" gives
    /// filename="a.bin". Missing keys and bare tokens give an empty string, which the upload code
    /// treats as not set.
    /// </summary>
    public string GetContentDisposition(string key)
    {
      string val;
      if (m_contentDisposition.TryGetValue(key, out val) && val != null)
        return string.Format(formatContentDisposition, key, val);
      return string.Empty; 
    }

    public string GetContentTypes()
    {
      string content = "";
      foreach (string c in m_contentType)
      {
        if (content.Length > 0)
          content += "; ";
        content += c;
      }
      return content;
    }

    /// <summary>
    /// Replaces the value of an existing key; the single-argument form uses Dictionary.Add and
    /// throws on a duplicate key.
    /// </summary>
    public void AddContentDisposition(string key, string val)
    {
      if (m_contentDisposition.ContainsKey(key))
      {
        m_contentDisposition[key] = val;
        return;
      }
      m_contentDisposition.Add(key, val);
    }
    public void AddContentDisposition(string val)
    {
      m_contentDisposition.Add(val, null);
    }
    /// <summary>
    /// Content-type parts are appended in order, and duplicates are kept.
    /// </summary>
    public void AddContentType(string key, string val)
    {
      m_contentType.Add(key + "=\"" + val + "\"");
    }
    public void AddContentType(string val)
    {
      m_contentType.Add(val);
    }

    private Dictionary<string, string> m_contentDisposition =
      new Dictionary<string, string>();
    private List<string> m_contentType = new List<string>();
  }
}
