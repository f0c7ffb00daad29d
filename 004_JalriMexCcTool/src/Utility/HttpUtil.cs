/*
 * Sends requests through HttpWebRequest from static methods: an XML POST authenticated with a
 * client certificate loaded from a file, a JSON POST whose reply is URL-decoded, and a file
 * download written to a temporary file first. Each call builds its own request; only the
 * certificate method changes shared state, the process-wide ServicePointManager values.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using JalriMex.CcTool.Model.Enums;

namespace JalriMex.CcTool.Utility
{
  public class HttpUtil : BaseUtil
  {
    /// <summary>
    /// Posts content as UTF-8 text/xml with the certificate at certificatePath, opened with
    /// certPassword, attached for TLS client authentication, and returns the reply trimmed of
    /// surrounding whitespace.
    /// </summary>
    public static string HttpWebRequestWithCertificate(string url, string content, string certificatePath, string certPassword)
    {
      GC.Collect();
      string result = string.Empty;
      HttpWebRequest httpWebRequest = null;
      HttpWebResponse httpWebResponse = null;
      try
      {
        // Both values are process-wide, so restricting TLS to 1.2 here also applies to requests
        // made afterwards by other code in the process, HttpClientUtil included.
        ServicePointManager.DefaultConnectionLimit = 200;
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
        httpWebRequest.Method = "POST";
        httpWebRequest.Timeout = 30000;
        httpWebRequest.ContentType = "text/xml";
        byte[] bytes = Encoding.UTF8.GetBytes(content);
        httpWebRequest.ContentLength = bytes.Length;
        X509Certificate2 certificate = new X509Certificate2(certificatePath, certPassword);
        httpWebRequest.ClientCertificates.Add(certificate);
        Stream requestStream = httpWebRequest.GetRequestStream();
        requestStream.Write(bytes, 0, bytes.Length);
        requestStream.Close();
        httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
        StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream(), Encoding.UTF8);
        result = streamReader.ReadToEnd().Trim();
        streamReader.Close();
      }
      catch (Exception ex)
      {
        // passed on, so that the caller reports the failure instead of taking it for an empty reply
        throw;
      }
      finally
      {
        // Runs on success and failure alike, so the connection is released even when the exception
        // is passed on.
        httpWebResponse?.Close();
        httpWebRequest?.Abort();
      }

      return result;
    }

    /// <summary>
    /// Failures while connecting or writing the body happen before the try and reach the caller;
    /// only a WebException from GetResponse, which includes non-success statuses, is logged and
    /// returns an empty string.
    /// </summary>
    public static string Post(string httpUrl,string jsonData)
    {
      string result = "";
      Log.Debug("请求报文：" + httpUrl);
      HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(httpUrl);
      httpWebRequest.Method = "POST";
      httpWebRequest.ContentType = "application/json";
      byte[] bytes = Encoding.UTF8.GetBytes(jsonData.ToString());
      httpWebRequest.ContentLength = bytes.Length;
      using (Stream stream = httpWebRequest.GetRequestStream())
      {
        stream.Write(bytes, 0, bytes.Length);
      }

      try
      {
        using (HttpWebResponse httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse)
        {
          // The whole reply is URL-decoded, so a '+' becomes a space and %XX sequences become the
          // characters they encode.
          result = HttpUtility.UrlDecode(new StreamReader(httpWebResponse.GetResponseStream(), Encoding.UTF8).ReadToEnd());
        }
      }
      catch (WebException ex)
      {
        Log.Error("HttpUtil=>PostJson=>WebException：" + ex.Message);
        return result;
      }

      return result;
    }

    /// <summary>
    /// 下载文件（先写临时文件，完成后替换）；progress 报告百分比，可为null
    /// </summary>
    public static void DownLoad(string url, string fileName, Action<int> progress, int timeout)
    {
      HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
      // In milliseconds; it limits waiting for the response, while reads from the body fall under
      // the request's separate read/write timeout.
      request.Timeout = timeout;
      using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
      using (Stream stream = response.GetResponseStream())
      using (FileStream fs = new FileStream(fileName + ".tmp", FileMode.Create))
      {
        byte[] buffer = new byte[8192];
        long done = 0;
        int n;
        while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
        {
          fs.Write(buffer, 0, n);
          done += n;
          if (response.ContentLength > 0)
          {
            // The percent is truncated: 4096 of 8192 bytes reports 50, and 8191 of 8192 reports
            // 99. A reply without a length gives ContentLength -1, so nothing is reported.
            progress?.Invoke((int)(done * 100 / response.ContentLength));
          }
        }
      }
      // The using block has already closed the temporary file, which the move requires; File.Move
      // fails when the target exists, so the old file is deleted first. If the download throws,
      // the .tmp file stays and fileName keeps its old contents.
      if (File.Exists(fileName))
      {
        File.Delete(fileName);
      }
      File.Move(fileName + ".tmp", fileName);
    }
  }
}
