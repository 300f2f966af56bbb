/*
 * Tests PresetManager on a user folder that is deleted before each test, so the manager starts
 * with only the Basic preset. Source folders for import are built from placeholder files. The
 * tests cover import, export and rename, and the refusals for Basic and for names already in use.
 * They also check that the English and Japanese language files hold the same keys and cover every
 * key the source code looks up. SourceRoot finds the source folder by walking up from the test
 * binaries.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using WpfApp1.Features.Settings;
using Xunit;

namespace WpfApp1.Tests;

public class PresetManagerTests
{
    private static PresetManager CreateInFreshUserFolder()
    {
        // With Presets deleted, the new manager must create Basic again with all its files.
        var presets = Path.Combine(TestEnvironment.UserData, "Presets");
        if (Directory.Exists(presets))
            Directory.Delete(presets, true);
        return new PresetManager();
    }

    private static string CreatePresetFolder(string name, params string[] fileNames)
    {
        // Each call gets a unique parent, so the same preset name can be reused without clashing;
        // the folder's own name is the preset name.
        var folder = Path.Combine(TestEnvironment.DataHome, "source-" + Guid.NewGuid().ToString("N"), name);
        Directory.CreateDirectory(folder);
        // Each file holds an empty JSON array.
        foreach (var fileName in fileNames)
            File.WriteAllText(Path.Combine(folder, fileName), "[]");
        return folder;
    }

    [Fact]
    public void LanguageFilesHoldTheSameKeysAndEveryKeyTheCodeUses()
    {
        var languages = Path.Combine(SourceRoot(), "Resources", "Languages");
        var en = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(languages, "en.json")))!;
        var ja = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(languages, "ja.json")))!;

        // Both files must hold exactly the same keys.
        Assert.Equal(en.Keys.OrderBy(x => x), ja.Keys.OrderBy(x => x));
        // Collects each literal key passed to the LanguageManager indexer in the sources, skipping
        // build output under obj. Keys built at run time do not match this pattern.
        var used = Directory.GetFiles(SourceRoot(), "*.cs", SearchOption.AllDirectories)
            .Where(f => !f.Contains($"{Path.DirectorySeparatorChar}obj{Path.DirectorySeparatorChar}"))
            .SelectMany(f => Regex.Matches(File.ReadAllText(f), @"LanguageManager\[\s*""([^""]+)""\]"))
            .Select(m => m.Groups[1].Value)
            .Distinct();
        Assert.Empty(used.Except(en.Keys));
    }

    [Fact]
    public void FreshUserFolderGetsBasicWithAllFiles_AndBasicIsProtected()
    {
        var manager = CreateInFreshUserFolder();

        Assert.Equal(new[] { PresetManager.DefaultPresetName }, manager.GetPresetNames());
        Assert.Empty(manager.GetMissingFiles(manager.GetPresetFolder("Basic")));
        // A padded, lower-case spelling of Basic is refused as well.
        Assert.Throws<InvalidOperationException>(() => manager.RenamePreset(" basic ", "Other"));
        Assert.Throws<InvalidOperationException>(() => manager.DeletePreset("Basic"));
        // Export of Basic is refused even with true as the last argument.
        Assert.Throws<InvalidOperationException>(() => manager.ExportPresetFolder("Basic", TestEnvironment.DataHome, true));
    }

    [Fact]
    public void ImportCopiesMissingFilesFromBasicOnlyWhenAsked()
    {
        var manager = CreateInFreshUserFolder();
        var source = CreatePresetFolder("Magazine", "colors.json", "fontMap.json");

        // Without the last flag, a folder that lacks files is refused and no preset is created.
        Assert.Throws<InvalidDataException>(() => manager.ImportPresetFolder(source, false, false));
        Assert.False(manager.Exists("Magazine"));

        Assert.Equal("Magazine", manager.ImportPresetFolder(source, false, true));
        // With the flag, the missing files are copied from Basic.
        Assert.Empty(manager.GetMissingFiles(manager.GetPresetFolder("Magazine")));
        // A second import under the same name fails.
        Assert.Throws<IOException>(() => manager.ImportPresetFolder(source, false, true));
    }

    [Fact]
    public void ExportWritesTheFiveFilesUnderThePresetName()
    {
        var manager = CreateInFreshUserFolder();
        // A source holding every required file imports without anything copied from Basic.
        manager.ImportPresetFolder(CreatePresetFolder("Catalogue", PresetManager.RequiredFileNames), false, false);
        var destinationRoot = Path.Combine(TestEnvironment.DataHome, "export-" + Guid.NewGuid().ToString("N"));

        var exported = manager.ExportPresetFolder("Catalogue", destinationRoot, false);

        Assert.Equal(Path.Combine(destinationRoot, "Catalogue"), exported);
        Assert.Empty(manager.GetMissingFiles(exported));
        // A second export to the same root, with false as the last argument, fails because the
        // folder now exists.
        Assert.Throws<IOException>(() => manager.ExportPresetFolder("Catalogue", destinationRoot, false));
    }

    [Fact]
    public void RenameMovesTheFolderAndRefusesAnExistingName()
    {
        var manager = CreateInFreshUserFolder();
        manager.ImportPresetFolder(CreatePresetFolder("Old", PresetManager.RequiredFileNames), false, false);
        manager.ImportPresetFolder(CreatePresetFolder("Taken", PresetManager.RequiredFileNames), false, false);

        manager.RenamePreset("Old", "New");

        Assert.False(manager.Exists("Old"));
        Assert.Empty(manager.GetMissingFiles(manager.GetPresetFolder("New")));
        // Renaming onto an existing preset fails and leaves the source preset in place.
        Assert.Throws<IOException>(() => manager.RenamePreset("New", "Taken"));
        Assert.True(manager.Exists("New"));
    }

    private static string SourceRoot()
    {
        var folder = new DirectoryInfo(AppContext.BaseDirectory);
        // Walks up until a folder holds src/WpfApp1.csproj. If no folder does, Parent becomes null
        // and the next check throws.
        while (!File.Exists(Path.Combine(folder.FullName, "src", "WpfApp1.csproj")))
            folder = folder.Parent!;
        return Path.Combine(folder.FullName, "src");
    }
}
