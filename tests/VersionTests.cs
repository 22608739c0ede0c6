/*
 * Checks the Library's own update flow in the in-process app, where downloaded installers land
 * under Cache/LibraryInstaller in the data folder, plus version comparison and the cache's
 * least-recently-used deletion.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

[Collection("Library")]
public class VersionTests
{
    readonly ServerFixture server;
    public VersionTests(ServerFixture server) { this.server = server; }

    const string Offer = "A new Library updates is available!";

    static string Installers(string data) { return Path.Combine(data, "Cache", "LibraryInstaller"); }

    [Fact]
    public void ANewerLibraryIsOfferedDownloadedAndOfferedForInstall()
    {
        string data = Lib.Start(server);
        Lib.UntilShown(Offer);
        Lib.Do("click \"Alert Message(Clone)/PrimaryButton\"");   // Download Library0.7.1
        Lib.UntilShown("Install Library0.7.1");
        // The file's exact contents, newline included, show the installer came from the shared
        // server.
        Assert.Equal("placeholder installer Library-Client-0.7.1.exe\n", File.ReadAllText(Path.Combine(Installers(data), "Library-Client-0.7.1.exe")));
    }

    [Fact]
    public void NotNowOffersOnlyANewerInstallerAlreadyDownloaded()
    {
        string data = Lib.TempDir("data");
        Directory.CreateDirectory(Installers(data));
        // An older installer already on disk must not be offered by Not Now.
        File.WriteAllText(Path.Combine(Installers(data), "Library-Client-0.6.8.exe"), "old");
        Lib.Start(server, data);
        Lib.UntilShown(Offer);
        Lib.Do("click \"Alert Message(Clone)/SecondaryButton\"");   // Not Now
        // The condition is never true, so this just runs half a second of steps, and the false
        // result is ignored.
        Player.StepUntil(() => false, 0.5);
        Assert.DoesNotContain("Install Library", Lib.Screen());
        Lib.Start(server, data);
        Lib.UntilShown(Offer);
        // Written after the offer shows but before Not Now, so the click finds the newer
        // installer.
        File.WriteAllText(Path.Combine(Installers(data), "Library-Client-0.7.1.exe"), "new");
        Lib.Do("click \"Alert Message(Clone)/SecondaryButton\"");
        Lib.UntilShown("Install Library0.7.1");
    }

    /// <summary>
    /// Each case expects a positive sign: 0.10.0 is newer than 0.9.0 although it sorts first as
    /// text, 1 beats 0.9 on its first number, and 0.5b2 beats 0.4.9 on its second.
    /// </summary>
    [Theory]
    [InlineData("0.10.0", "0.9.0", 1)]
    [InlineData("1", "0.9", 1)]
    [InlineData("0.5b2", "0.4.9", 1)]
    public void VersionsCompareByTheirNumbers(string a, string b, int sign)
    {
        Assert.Equal(sign, Math.Sign(VersionManager.compareVersion(a, b)));
    }

    [Fact]
    public void TheCacheDeletesItsLeastRecentlyUsedItemAndRemovesByFullName()
    {
        Lib.Start(server);
        string dir = Lib.TempDir("cache");
        string[] files = new string[3];
        for (int i = 0; i < 3; i++)
        {
            files[i] = Path.Combine(dir, "f" + i);
            File.WriteAllText(files[i], "x");
            // The times are a day apart, with f0 the newest and f2 the oldest.
            File.SetLastAccessTime(files[i], new DateTime(2026, 1, 3 - i));   // f2 least recently used
            CacheManager.AddCacheItem(new FileInfo(files[i]));
        }
        string folder = Path.Combine(dir, "d");   // a folder, used before them all
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "x"), "x");
        CacheManager.AddCacheItem(new DirectoryInfo(folder));
        // Set after adding and older than every file, so the first delete takes the folder and its
        // contents.
        Directory.SetLastAccessTime(folder, new DateTime(2025, 12, 31));
        CacheManager.DeleteTopCacheItem();
        Assert.False(Directory.Exists(folder));
        Assert.Equal(new[] { true, true, true }, Array.ConvertAll(files, File.Exists));
        File.Delete(files[2]);   // deleted outside the cache: it leaves, and the next one goes
        CacheManager.DeleteTopCacheItem();
        CacheManager.DeleteTopCacheItem();
        Assert.Equal(new[] { true, false, false }, Array.ConvertAll(files, File.Exists));
        // The path with a "." segment still removes f0, so matching is by the resolved full name.
        CacheManager.RemoveCacheItem(new FileInfo(Path.Combine(dir, ".", "f0")));
        Assert.False(File.Exists(files[0]));
        string other = Path.Combine(dir, "other");
        File.WriteAllText(other, "x");
        // A file that was never added is left on disk.
        CacheManager.RemoveCacheItem(new FileInfo(other));
        Assert.True(File.Exists(other));
    }
}
