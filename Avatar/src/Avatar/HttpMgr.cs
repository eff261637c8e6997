/*
 * Sends HTTP requests with UnityWebRequest, which is always driven as a coroutine. RequestGet
 * starts its own coroutine through CoroutineHelper and reports through a (status-or-error, body)
 * callback. RequestPost is an iterator that the caller must run. It builds an HttpRequest with a
 * UTF-8 JSON body, runs it through an HttpClient, and hands that client to the callback. The
 * callback reads IsSuccessful, Error or Response from the client.
 */
using System.Collections;
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Framework;

namespace Avatar
{
public class HttpMgr : Singleton<HttpMgr>
{
    public void Init()
    {
    }

    IEnumerator HttpRequestGet(string url, Action<string, object> OnCompleted)
    {
        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();

            long responseCode = request.responseCode;

            if (request.result == UnityWebRequest.Result.Success)
            {
                // On success the first argument is the status code as text, for example "200", and
                // the second is the body text.
                OnCompleted?.Invoke(responseCode.ToString(), request.downloadHandler.text);
            }
            else if (request.result == UnityWebRequest.Result.ProtocolError || request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.DataProcessingError)
            {
                // On failure the first argument is the error text and the body is null.
                OnCompleted?.Invoke(request.error, null);
            }

            request.Dispose();
        }
    }
    IEnumerator HttpRequestPost(string url, WWWForm form, Action<string, object> OnCompleted)
    {
        using (UnityWebRequest request = UnityWebRequest.Post(url, form))
        {
            // The form is still sent as a form post, and only the content-type header claims JSON.
            request.SetRequestHeader("content-type", "application/json");
            yield return request.SendWebRequest();

            long responseCode = request.responseCode;

            if (request.result == UnityWebRequest.Result.Success)
            {
                OnCompleted?.Invoke(responseCode.ToString(), request.downloadHandler.text);
            }
            else if (request.result == UnityWebRequest.Result.ProtocolError || request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.DataProcessingError)
            {
                OnCompleted?.Invoke(request.error, null);
            }

            request.Dispose();
        }
    }

    public void RequestGet(string url, Action<string, object> callback)
    {
        // The coroutine is started under the name "HttpRequestGet".
        CoroutineHelper.instance.DoFunc("HttpRequestGet", HttpRequestGet(url, callback), false);
    }

    public System.Collections.IEnumerator RequestPost(string url, string data, Action<HttpClient> callback)
    {
        HttpRequest request = new HttpRequest(url)
                .AddHeader("Content-Type", "application/json")
                .Post(HttpRequestBody.From(data));

        HttpClient http = new HttpClient();
        yield return http.SendRequest(request);
        // The callback runs after the request finishes, whether it succeeded or not.
        callback?.Invoke(http);
    }

    public void Dispose()
    {
    }
}

/// <summary>
/// Runs one request and keeps its outcome. After SendRequest, either httpError or httpResponse is
/// set.
/// </summary>
public class HttpClient
{
    HttpResponse httpResponse;
    string httpError;
    UnityWebRequest httpWebRequest;
    public HttpClient()
    {
        httpError = null;
        httpResponse = null;
        httpWebRequest = null;
    }
    public IEnumerator SendRequest(HttpRequest httpRequest)
    {
        using (httpWebRequest = new UnityWebRequest(httpRequest.Url(), httpRequest.Method()))
        {
            // The timeout comes from the HttpRequest.
            httpWebRequest.timeout = httpRequest.Timeout();

            HttpRequestBody body = httpRequest.Body();
            if (body != null)
            {
                // A body is attached only when one exists, with its own content type.
                UploadHandler uploader = new UploadHandlerRaw(body.Body());
                uploader.contentType = body.ContentType();
                httpWebRequest.uploadHandler = uploader;
            }

            Dictionary<string, string> headers = httpRequest.Headers();
            if (headers != null)
            {
                foreach (var header in headers)
                {
                    httpWebRequest.SetRequestHeader(header.Key, header.Value);
                }
            }
            // Buffers the response so that HttpResponse.From can read it.
            httpWebRequest.downloadHandler = new DownloadHandlerBuffer();
            yield return httpWebRequest.SendWebRequest();
            // Only connection errors count as failure here. HTTP 4xx and 5xx still build a
            // response, and IsSuccessful returns true for them.
            if (httpWebRequest.result == UnityWebRequest.Result.ConnectionError)
            {
                httpError = httpWebRequest.error;
            }
            else
            {
                httpResponse = HttpResponse.From(httpWebRequest);
            }
        }
    }
    public void Abort()
    {
        httpWebRequest.Abort();
    }
    public bool IsSuccessful()
    {
        // Also returns true before any request has been sent, because httpError starts as null.
        return httpError == null;
    }
    public string Error()
    {
        return httpError;
    }
    public HttpResponse Response()
    {
        return httpResponse;
    }
}

/// <summary>
/// One request to send through HttpClient: url, method, headers, body and timeout. AddHeader and
/// Post return this, so calls can be chained. A new request is a GET with no body.
/// </summary>
public class HttpRequest
{
    private string url;
    private string method;
    private int timeout;
    private Dictionary<string, string> headers;
    private HttpRequestBody body;

    public HttpRequest(string url)
    {
        this.url = url;
        this.method = UnityWebRequest.kHttpVerbGET;
        // 超时时间, 单位秒
        this.timeout = 10;
        this.headers = new Dictionary<string, string>();
        this.body = null;
    }

    public HttpRequest AddHeader(string name, string value)
    {
        // A second header with the same name replaces the first.
        this.headers[name] = value;
        return this;
    }

    public HttpRequest Post(HttpRequestBody body)
    {
        this.method = UnityWebRequest.kHttpVerbPOST;
        this.body = body;
        return this;
    }

    public string Url() { return this.url; }
    public string Method() { return this.method; }
    public int Timeout() { return this.timeout; }
    public Dictionary<string, string> Headers() { return this.headers; }
    public HttpRequestBody Body() { return this.body; }
}

/// <summary>
/// The status code and body text of a finished request, copied out of the UnityWebRequest so
/// they stay readable after it is disposed.
/// </summary>
public class HttpResponse
{
    private long code;
    private string text;

    private HttpResponse(long code, string text)
    {
        this.code = code;
        this.text = text;
    }

    public static HttpResponse From(UnityWebRequest request)
    {
        return new HttpResponse(request.responseCode, request.downloadHandler.text);
    }

    public long Code() { return this.code; }
    public string Text() { return this.text; }
}

/// <summary>
/// Collects multipart sections. Each Add method returns this, so calls can be chained.
/// </summary>
public class HttpFormData
{
    private List<IMultipartFormSection> formData;

    public HttpFormData()
    {
        this.formData = new List<IMultipartFormSection>();
    }

    public HttpFormData AddField(string name, string value)
    {
        this.formData.Add(new MultipartFormDataSection(name, value));
        return this;
    }

    public HttpFormData AddFile(string name, byte[] data)
    {
        this.formData.Add(new MultipartFormFileSection(name, data));
        return this;
    }

    public List<IMultipartFormSection> MultipartForm() { return this.formData; }
}

public class HttpRequestBody
{
    private string contentType;
    private byte[] body;

    private HttpRequestBody(string contentType, byte[] body)
    {
        this.contentType = contentType;
        this.body = body;
    }

    public static HttpRequestBody From(string value)
    {
        // The value is encoded as UTF-8 and always labelled application/json.
        byte[] data = System.Text.Encoding.UTF8.GetBytes(value.ToCharArray());
        return new HttpRequestBody("application/json", data);
    }

    public string ContentType()
    {
        return this.contentType;
    }
    public byte[] Body() { return this.body; }
}
}
