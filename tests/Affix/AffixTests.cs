/*
 * Integration tests for the attachment endpoints, run over HTTP clients signed in as freshly
 * registered users. Each test uploads through a multipart helper and checks that the download
 * endpoint returns the same bytes. The cases cover whole-file text and image upload, chunked
 * upload, merging separate pieces, and deletion. A second user confirms that another account
 * cannot reach the files.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Net;
using System.Text.Json;
using Model;
using Xunit;

namespace Tests.Affix;

/// <summary>
/// Shares one App fixture across the "app" collection, so the host starts once and these tests
/// never run in parallel with the others in it.
/// </summary>
[Collection("app")]
public class AffixTests
{
    private readonly App app;

    public AffixTests(App app) => this.app = app;

    /// <summary>
    /// Sends the bytes as form field "file" plus any extra string fields, fails on a non-success
    /// status, and returns the parsed JSON root.
    /// </summary>
    private static JsonElement Upload(HttpClient client, string url, byte[] bytes, string fileName, params (string name, string value)[] fields)
    {
        var form = new MultipartFormDataContent { { new ByteArrayContent(bytes), "file", fileName } };
        foreach (var (name, value) in fields)
        {
            form.Add(new StringContent(value), name);
        }
        HttpResponseMessage response = client.PostAsync(url, form).Result;
        Assert.True(response.IsSuccessStatusCode, url + " " + response.StatusCode);
        return JsonDocument.Parse(response.Content.ReadAsStringAsync().Result).RootElement;
    }

    /// <summary>
    /// Asserts the exact status code, so it also proves a file is gone or hidden when NotFound is
    /// expected.
    /// </summary>
    private static byte[] Download(HttpClient client, string guid, HttpStatusCode expected = HttpStatusCode.OK)
    {
        HttpResponseMessage response = client.GetAsync("/Affix/Download?fileGuid=" + guid).Result;
        Assert.Equal(expected, response.StatusCode);
        return response.Content.ReadAsByteArrayAsync().Result;
    }

    [Fact]
    public void UploadWholeFilesThenDownloadThem()
    {
        HttpClient client = app.Client(app.NewUser());
        byte[] text = System.Text.Encoding.UTF8.GetBytes("请假说明");
        // A text file must report isimg 0; its affixguid is reused below to group the next upload.
        JsonElement note = Upload(client, "/Affix/Upload", text, "note.txt", ("issmall", "1"));
        Assert.Equal(0, note.GetProperty("isimg").GetInt32());
        Assert.Equal(text, Download(client, note.GetProperty("id").GetString()));

        using var png = new MemoryStream();
        using (var bitmap = new Bitmap(120, 10))
        {
            bitmap.Save(png, ImageFormat.Png);
        }
        // Reusing the first affixguid puts the PNG in the same group, so two rows share it; width
        // echoes the 120-pixel bitmap.
        JsonElement image = Upload(client, "/Affix/Upload", png.ToArray(), "pic.png", ("issmall", "1"), ("affixguid", note.GetProperty("affixguid").GetString()));
        Assert.Equal((1, 120), (image.GetProperty("isimg").GetInt32(), image.GetProperty("width").GetInt32()));
        Assert.Equal(2, app.Data.Ot_Affix.FetchList(new Ot_Affix { AFFIXGUID = note.GetProperty("affixguid").GetString() }).Count);

        Download(client, Guid.NewGuid().ToString(), HttpStatusCode.NotFound);
        // A different user asking for the same GUID also gets NotFound.
        Download(app.Client(app.NewUser()), note.GetProperty("id").GetString(), HttpStatusCode.NotFound);
    }

    [Fact]
    public void UploadInPiecesThenDownloadWhole()
    {
        HttpClient client = app.Client(app.NewUser());
        // 30000 seeded bytes go up as three 10000-byte pieces: pieces 0 and 1 answer 201, the last
        // answers 200, and its id downloads the whole file.
        byte[] whole = new byte[30000];
        new Random(7).NextBytes(whole);
        string group = Guid.NewGuid().ToString();
        JsonElement last = default;
        for (int i = 0; i < 3; i++)
        {
            last = Upload(client, "/Affix/UploadFile", whole.Skip(i * 10000).Take(10000).ToArray(), "piece",
                ("pieceindex", i.ToString()), ("piecetotal", "3"), ("affixguid", group), ("filename", "big.bin")).GetProperty("Data")[0];
            Assert.Equal(i < 2 ? 201 : 200, last.GetProperty("status").GetInt32());
        }
        Assert.Equal(whole, Download(client, last.GetProperty("id").GetString()));
    }

    [Fact]
    public void MergePiecesIntoOneFile()
    {
        HttpClient client = app.Client(app.NewUser());
        byte[] whole = new byte[30000];
        new Random(9).NextBytes(whole);
        // Pieces are uploaded in order 2, 1, 0 with index-prefixed names, so the merge must
        // restore the original order to match the bytes.
        var urls = Enumerable.Range(0, 3).Reverse().Select(i => Upload(client, "/Affix/Upload", whole.Skip(i * 10000).Take(10000).ToArray(), i + "_big.bin", ("issmall", "0")).GetProperty("url").GetString()).ToList();

        JsonElement merged = App.Post(client, "/Affix/UploadOK", new { fnames = string.Join("|", urls), fullname = "big.bin" });
        Assert.Equal(1, merged.GetProperty("status").GetInt32());
        Assert.Equal(whole, Download(client, merged.GetProperty("id").GetString()));
        // No piece file may remain after merging; each URL becomes a relative path by dropping
        // leading backslashes and swapping separators.
        Assert.Empty(urls.Where(u => File.Exists(Path.Combine(App.WebRoot, u.TrimStart('\\').Replace('\\', '/')))));
    }

    [Fact]
    public void DeleteAFile()
    {
        HttpClient client = app.Client(app.NewUser());
        string guid = Upload(client, "/Affix/Upload", new byte[] { 1, 2, 3 }, "a.bin", ("issmall", "1")).GetProperty("id").GetString();

        // Another user's delete fails with 未找到！, so the file is still there for the owner's delete
        // to succeed.
        Assert.Equal("未找到！", App.Post(app.Client(app.NewUser()), "/Affix/DelFile", new { GUID = guid }).GetProperty("ErrorString").GetString());
        Assert.True(App.Post(client, "/Affix/DelFile", new { GUID = guid }).GetProperty("Success").GetBoolean());
        Download(client, guid, HttpStatusCode.NotFound);
    }
}
