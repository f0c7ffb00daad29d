/*
 * Wraps one HttpClient per instance to send GET, form POST, JSON PUT, DELETE and multipart upload
 * requests synchronously, blocking on each task's Result, and to download files with resume. Every
 * request carries the default headers set in the constructor, including Accept-Encoding: gzip, so
 * each text-returning method checks the response's Content-Encoding and unzips the body itself
 * before reading it as a string. BuildQuery produces the form body that PostAsync sends. GetAsync
 * lets failures reach the caller, while the other methods log the exception message and return an
 * empty string, null or nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;

namespace JalriMex.CcTool.Utility
{
  /// <summary>
  /// Holds one HttpClient for its lifetime; after Dispose no request method can be used on the
  /// instance.
  /// </summary>
  public class HttpClientUtil : BaseUtil, IDisposable
  {
    /// <summary>
    /// Shared by every request method, so the timeout and default headers set in the constructor
    /// apply to all of them.
    /// </summary>
    private readonly HttpClient client;

    public HttpClientUtil()
    {
      // The three-minute limit replaces HttpClient's 100-second default for every request on this
      // client.
      this.client = new HttpClient()
            {
          Timeout = TimeSpan.FromMinutes(3.0)
            };
      // Both ServicePointManager settings are process-wide statics, so creating an instance
      // changes them for all HTTP code in the process, including HttpUtil, and whichever code sets
      // them last wins; the list here allows TLS 1.0 through 1.2.
      ServicePointManager.Expect100Continue = true;
      ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
      this.AddDefaultHeader("Accept-Language", "zh-CN,zh;q=0.8,zh-TW;q=0.7,zh-HK;q=0.5,en-US;q=0.3,en;q=0.2");
      this.AddDefaultHeader("Connection", "keep-alive");
      this.AddDefaultHeader("User-Agent", "Mozilla/5.0 (X11; Linux x86_64; rv:60.0) Gecko/20100101 Firefox/60.0");
      this.AddDefaultHeader("Upgrade-Insecure-Requests", "1");
      // A plain HttpClient does not decompress automatically, so asking for gzip means bodies may
      // arrive compressed; the Content-Encoding checks in each request method depend on this
      // pairing.
      this.AddDefaultHeader("Accept-Encoding", "gzip");
    }

    /// <summary>
    /// Adds a header to every later request from this instance; an empty name is rejected here, and
    /// the request header collection itself rejects names that belong on content, such as
    /// Content-Type.
    /// </summary>
    public void AddDefaultHeader(string name, string value)
    {
      if (string.IsNullOrEmpty(name))
      {
        throw new ArgumentNullException("name");
      }

      this.client.DefaultRequestHeaders.Add(name, value);
    }

    /// <summary>
    /// Builds key=value pairs joined by '&amp;', with keys in sorted order and never encoded,
    /// skipping pairs whose key or value is null or empty. Example: {b:"x y", a:"1", c:""} gives
    /// "a=1&amp;b=x%20y".
    /// </summary>
    public string BuildQuery(IDictionary<string, string> parameters, bool urlencode = true)
    {
      if (parameters == null || parameters.Count <= 0)
      {
        return string.Empty;
      }

      // Copying into a SortedDictionary fixes the output order by key with the default string
      // comparer, whatever the input dictionary's order.
      var enumerator = new SortedDictionary<string, string>(parameters).GetEnumerator();
      StringBuilder stringBuilder = new StringBuilder();
      while (enumerator.MoveNext())
      {
        string key = enumerator.Current.Key;
        string value = enumerator.Current.Value;
        if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
        {
          if (urlencode)
          {
            value = HttpUtility.UrlEncode(value, Encoding.UTF8);
            // UrlEncode writes spaces as '+', while a literal '+' is already encoded as %2b, so
            // this replacement turns only spaces into %20.
            value = value.Replace("+", "%20");
          }

          stringBuilder.AppendFormat("{0}={1}&", key, value);
        }
      }

      // Every pair may have been skipped, leaving nothing to trim.
      if (stringBuilder.Length <= 0)
      {
        return string.Empty;
      }

      // Drops the '&' left after the last pair.
      return stringBuilder.Remove(stringBuilder.Length - 1, 1).ToString();
    }

    /// <summary>
    /// Nothing is caught here: an empty url, a non-success status or a network error reaches the
    /// caller, network errors arriving wrapped in an AggregateException from Result.
    /// </summary>
    public string GetAsync(string url)
    {
      if (string.IsNullOrEmpty(url))
      {
        throw new ArgumentNullException("url");
      }

      HttpResponseMessage result = this.client.GetAsync(url).Result;
      result.EnsureSuccessStatusCode();
      // A gzip Content-Encoding means the body is still compressed and must be unzipped before
      // reading; any other body is read as text directly.
      if (result.IsSuccessStatusCode && result.Content.Headers.ContentEncoding.Contains("gzip"))
      {
        using (Stream stream = result.Content.ReadAsStreamAsync().Result)
        {
          using (GZipStream gzip = new GZipStream(stream, CompressionMode.Decompress))
          {
            // Without an encoding argument the reader decodes the unzipped bytes as UTF-8 unless a
            // byte-order mark says otherwise, ignoring any charset in Content-Type.
            using (StreamReader streamReader = new StreamReader(gzip))
            {
              return streamReader.ReadToEndAsync().Result;
            }
          }
        }
      }

      return result.Content.ReadAsStringAsync().Result;
    }

    /// <summary>
    /// Sends parameters as a UTF-8 application/x-www-form-urlencoded body, such as a BuildQuery
    /// result; any failure, a non-success status included, is logged and returns an empty string,
    /// so an empty result can mean failure or an empty reply.
    /// </summary>
    public string PostAsync(string url, string parameters)
    {
      try
      {
        if (string.IsNullOrEmpty(url))
        {
          throw new ArgumentNullException("url");
        }

        StringContent content = new StringContent(parameters, Encoding.UTF8, "application/x-www-form-urlencoded");
        HttpResponseMessage result = this.client.PostAsync(url, content).Result;
        result.EnsureSuccessStatusCode();
        if (result.IsSuccessStatusCode && result.Content.Headers.ContentEncoding.Contains("gzip"))
        {
          using (Stream stream = result.Content.ReadAsStreamAsync().Result)
          {
            using (GZipStream gzip = new GZipStream(stream, CompressionMode.Decompress))
            {
              using (StreamReader streamReader = new StreamReader(gzip))
              {
                return streamReader.ReadToEndAsync().Result;
              }
            }
          }
        }

        return result.Content.ReadAsStringAsync().Result;
      }
      catch (Exception ex)
      {
        Log.Info(ex.Message);
        return string.Empty;
      }
    }

    /// <summary>
    /// Sends parameters as a UTF-8 JSON body; url and parameters are both required, and an empty
    /// value for either, like any request failure, is logged and returns an empty string.
    /// </summary>
    public string PutAsync(string url, string parameters)
    {
      try
      {
        if (string.IsNullOrEmpty(url))
        {
          throw new ArgumentNullException("url");
        }

        if (string.IsNullOrEmpty(parameters))
        {
          throw new ArgumentNullException("parameters");
        }

        StringContent content = new StringContent(parameters, Encoding.UTF8, "application/json");
        HttpResponseMessage result = this.client.PutAsync(url, content).Result;
        result.EnsureSuccessStatusCode();
        if (result.IsSuccessStatusCode && result.Content.Headers.ContentEncoding.Contains("gzip"))
        {
          using (Stream stream = result.Content.ReadAsStreamAsync().Result)
          {
            using (GZipStream gzip = new GZipStream(stream, CompressionMode.Decompress))
            {
              using (StreamReader streamReader = new StreamReader(gzip))
              {
                return streamReader.ReadToEndAsync().Result;
              }
            }
          }
        }

        return result.Content.ReadAsStringAsync().Result;
      }
      catch (Exception ex)
      {
        Log.Info(ex.Message);
        return string.Empty;
      }
    }

    /// <summary>
    /// Same error handling as PutAsync, with no request body.
    /// </summary>
    public string DeleteAsync(string url)
    {
      try
      {
        if (string.IsNullOrEmpty(url))
        {
          throw new ArgumentNullException("url");
        }

        HttpResponseMessage result = this.client.DeleteAsync(url).Result;
        result.EnsureSuccessStatusCode();
        if (result.IsSuccessStatusCode && result.Content.Headers.ContentEncoding.Contains("gzip"))
        {
          using (Stream stream = result.Content.ReadAsStreamAsync().Result)
          {
            using (GZipStream gzip = new GZipStream(stream, CompressionMode.Decompress))
            {
              using (StreamReader streamReader = new StreamReader(gzip))
              {
                return streamReader.ReadToEndAsync().Result;
              }
            }
          }
        }

        return result.Content.ReadAsStringAsync().Result;
      }
      catch (Exception ex)
      {
        Log.Info(ex.Message);
        return string.Empty;
      }
    }

    /// <summary>
    /// Posts a multipart form: each dictionary entry becomes a text part whose name is wrapped in
    /// double quotes, and the file at fileName is read whole into memory and added as one more
    /// part. Failures, a missing file included, are logged and give an empty string.
    /// </summary>
    public string PostUploadAsync(string url, Dictionary<string, string> parameters, string fileName)
    {
      try
      {
        // Disposing the multipart content also disposes every part added to it, which happens only
        // after the response has been read.
        using (MultipartFormDataContent multipartFormDataContent = new MultipartFormDataContent())
        {
          foreach (var parameter in parameters)
          {
            multipartFormDataContent.Add(new StringContent(parameter.Value), string.Format("\"{0}\"", parameter.Key));
          }

          string name = Path.GetFileNameWithoutExtension(fileName);
          string file = Path.GetFileName(fileName);
          // For a path ending in "report 1.xlsx" the part is named "report 1" and its filename is
          // sent escaped as "report%201.xlsx".
          multipartFormDataContent.Add(new ByteArrayContent(File.ReadAllBytes(fileName)), name, Uri.EscapeDataString(file));
          HttpResponseMessage result = this.client.PostAsync(url, multipartFormDataContent).Result;
          result.EnsureSuccessStatusCode();
          if (result.IsSuccessStatusCode && result.Content.Headers.ContentEncoding.Contains("gzip"))
          {
            using (Stream stream = result.Content.ReadAsStreamAsync().Result)
            {
              using (GZipStream gzip = new GZipStream(stream, CompressionMode.Decompress))
              {
                using (StreamReader streamReader = new StreamReader(gzip))
                {
                  return streamReader.ReadToEndAsync().Result;
                }
              }
            }
          }

          return result.Content.ReadAsStringAsync().Result;
        }
      }
      catch (Exception ex)
      {
        Log.Info(ex.Message);
        return string.Empty;
      }
    }

    /// <summary>
    /// Returns the open response body for the caller to read and dispose; null means the request
    /// failed and the message was logged.
    /// </summary>
    public Stream GetStreamAsync(string url)
    {
      try
      {
        if (string.IsNullOrEmpty(url))
        {
          throw new ArgumentNullException("url");
        }

        return client.GetStreamAsync(url).Result;
      }
      catch (Exception ex)
      {
        Log.Info(ex.Message);
        return null;
      }
    }
    
    /// <summary>
    /// Downloads fileUrl to fileName, continuing a shorter local file where the server answers with
    /// a partial reply; a HEAD request first fetches the remote size. Errors are logged with the
    /// full exception and not rethrown, so the method returns normally whether or not the file is
    /// complete.
    /// </summary>
    public void DownloadAsync(string fileUrl, string fileName)
    {
      try
      {
        long localLength = 0L;
        long? remoteLength = 0;
        if (File.Exists(fileName))
        {
          localLength = new FileInfo(fileName).Length;
        }

        using (HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Head, fileUrl))
        {
          using (var httpResponseMessage = client.SendAsync(requestMessage, HttpCompletionOption.ResponseHeadersRead).Result)
          {
            httpResponseMessage.EnsureSuccessStatusCode();
            // Without a Content-Length header the remote size becomes -1, which matches no local
            // length and is never above one, so the file is fetched in full without a Range
            // header.
            remoteLength = httpResponseMessage.Content.Headers.ContentLength ?? -1;
            // Equal sizes count as already downloaded. Example: a local file of 10000 bytes and a
            // remote Content-Length of 10000 return here without a GET.
            if (remoteLength.GetValueOrDefault() == localLength & remoteLength.HasValue)
            {
              return;
            }
          }
        }

        Log.Info("正在下载=>" + fileUrl);
        // A part file shorter than the server's asks for the rest; only a partial reply (206) is
        // appended, any other reply replaces the file.
        using (HttpRequestMessage getMessage = new HttpRequestMessage(HttpMethod.Get, fileUrl))
        {
          // Example: local 4096 bytes and remote 10000 sends Range: bytes=4096-; a local file of
          // 12000 bytes is larger, so the whole file is requested instead.
          if (localLength > 0 && localLength < remoteLength)
          {
            getMessage.Headers.Range = new RangeHeaderValue(localLength, null);
          }
          using (var httpResponseMessage = client.SendAsync(getMessage, HttpCompletionOption.ResponseHeadersRead).Result)
          using (FileStream stream = new FileStream(fileName, httpResponseMessage.StatusCode == HttpStatusCode.PartialContent ? FileMode.Append : FileMode.Create, FileAccess.Write))
          {
            using (Stream result = httpResponseMessage.Content.ReadAsStreamAsync().Result)
            { 
              // Copies in 8 KB chunks, finishing each read and write before the next, so only one
              // chunk is held in memory.
              byte[] buffer = new byte[8192];
              int read;
              // Starts from the bytes already on disk so the count covers the whole file, not just
              // this request.
              long downloaded = localLength;
              while ((read = result.ReadAsync(buffer, 0, buffer.Length).Result) > 0)
              {
                stream.WriteAsync(buffer, 0, read).Wait();
                downloaded += read;
                if (remoteLength.HasValue)
                {
                  // Example: resuming at 4096 bytes of a 20000-byte file, after one 8192-byte
                  // chunk downloaded is 12288 and percent is 61.44.
                  double percent = (double)downloaded / (double)remoteLength.Value * 100.0;
                  string.Format("正在下载，总{0}KB，已下载：{1}KB，进度：{2:F2}%", remoteLength / 1024L, downloaded / 1024L, percent);
                }
              }
            }
          }
        }

        Log.Info("完成下载=>" + fileName);
      }
      catch (Exception ex)
      {
        Log.Info(ex);
      }
    }

    /// <summary>
    /// Releases the client and its pooled connections.
    /// </summary>
    public void Dispose()
    {
      client?.Dispose();
    }
  }
}
