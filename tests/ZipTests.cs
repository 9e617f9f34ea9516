/*
 * Exercises the zip and encrypted-file helpers against real folders under the engine's data
 * folder, running in the shared "Game" collection with a booted game. Each zip test builds a fresh
 * fixture tree with Folder, pushes it through ZipUtil or ZipThread, and reads the extracted files
 * back. The encryption tests write through FileUtil and check both the raw bytes on disk and the
 * decrypted text.
 */
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class ZipTests
{
    readonly BootedGame game;
    public ZipTests(BootedGame game) { this.game = game; }

    /// <summary>
    /// Deletes any earlier run's folder first so stale output cannot satisfy the assertions, then
    /// writes src/a.txt and src/sub/b.txt so nesting is checked too.
    /// </summary>
    static string Folder(string name)
    {
        string dir = Path.Combine(Engine.DataFolder, "zip-tests", name);
        if (Directory.Exists(dir)) Directory.Delete(dir, true);
        Directory.CreateDirectory(Path.Combine(dir, "src", "sub"));
        File.WriteAllText(Path.Combine(dir, "src", "a.txt"), "alpha");
        File.WriteAllText(Path.Combine(dir, "src", "sub", "b.txt"), "beta");
        return dir;
    }

    [Fact]
    public void ZipUtilRoundTripsAFolderWithAPassword()
    {
        string dir = Folder("util");
        string zip = Path.Combine(dir, "data.zip");
        ZipUtil.CompressDirctory(Path.Combine(dir, "src"), zip, "pw", 5);
        Assert.True(ZipUtil.DecompressDirctory(zip, Path.Combine(dir, "out"), "pw"));
        Assert.Equal("alpha", File.ReadAllText(Path.Combine(dir, "out", "a.txt")));
        Assert.Equal("beta", File.ReadAllText(Path.Combine(dir, "out", "sub", "b.txt")));
    }

    [Fact]
    public void ZipThreadZipsAndUnzipsOnItsWorker()
    {
        string dir = Folder("thread");
        var done = new ManualResetEventSlim();
        bool ok = false;
        // OnFinish records the result and releases the event; the test waits at most 10 seconds
        // for it.
        var job = new ZipThread { UnZipDirectory = Path.Combine(dir, "src"), ZipFilePath = Path.Combine(dir, "data.zip"), Password = "pw", Level = 3, OnFinish = r => { ok = r; done.Set(); } };
        job.DoZipAsync();
        Assert.True(done.Wait(10000) && ok);
        Assert.False(job.IsRunning());

        // Clears the event and flag so the next wait reflects only the unzip.
        done.Reset(); ok = false;
        // Reuses the same job: ZipFilePath still names the archive just written, and
        // UnZipDirectory now means the extraction target.
        job.UnZipDirectory = Path.Combine(dir, "out");
        Assert.True(job.DoUnzipAsync());
        Assert.True(done.Wait(10000) && ok);
        Assert.Equal("alpha", File.ReadAllText(Path.Combine(dir, "out", "a.txt")));
        Assert.Equal("beta", File.ReadAllText(Path.Combine(dir, "out", "sub", "b.txt")));
    }

    [Fact]
    public void EncryptedFileTextRoundTripsAndIsNotPlain()
    {
        string path = Path.Combine(Engine.DataFolder, "zip-tests", "enc", "save.txt");
        // Includes non-ASCII characters so the round trip covers multibyte UTF-8.
        string text = "{\"gold\":1234,\"name\":\"测试\"}";
        FileUtil.WriteFileText(path, text, true);
        Assert.NotEqual(System.Text.Encoding.UTF8.GetBytes(text), File.ReadAllBytes(path));
        Assert.DoesNotContain("gold", File.ReadAllText(path));
        Assert.Equal(text, FileUtil.ReadFileText(path, true));
    }

    [Fact]
    public void AnEightCharacterKeyEncryptsWithThatKey()
    {
        string path = Path.Combine(Engine.DataFolder, "zip-tests", "enc", "keyed.txt");
        string other = Path.Combine(Engine.DataFolder, "zip-tests", "enc", "default.txt");
        FileUtil.WriteFileText(path, "keyed text", true, "k3y-8chr");
        FileUtil.WriteFileText(other, "keyed text", true);
        // The same plain text gives different bytes with a custom key than with the default one.
        Assert.NotEqual(File.ReadAllBytes(other), File.ReadAllBytes(path));
        Assert.Equal("keyed text", FileUtil.ReadFileText(path, true, "k3y-8chr"));
    }

    [Fact]
    public void UnzipSkipsEntriesThatLeaveTheFolder()
    {
        string dir = Folder("slip");
        string zip = Path.Combine(dir, "evil.zip");
        using (var output = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create(zip)))
        {
            // "../escaped.txt" would resolve to dir, outside out; extraction is still expected to
            // succeed while leaving that file out.
            foreach (string name in new[] { "../escaped.txt", "kept.txt" })
            {
                output.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry(name));
                // Using name.Length as the byte count works because both names are ASCII.
                output.Write(System.Text.Encoding.UTF8.GetBytes(name), 0, name.Length);
            }
        }
        Assert.True(ZipUtil.DecompressDirctory(zip, Path.Combine(dir, "out")));
        Assert.Equal("kept.txt", File.ReadAllText(Path.Combine(dir, "out", "kept.txt")));
        Assert.False(File.Exists(Path.Combine(dir, "escaped.txt")));
    }
}
