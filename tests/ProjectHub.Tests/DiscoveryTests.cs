/*
 * Tests project discovery, language detection and the import dialog view model against real
 * temporary folders. The discovery cases check which marker file wins, how the project is named,
 * which folders are skipped and where depth stops. The dialog cases check the button texts and
 * what Completed reports.
 */
using ProjectHub.Services;
using ProjectHub.ViewModels;
using ProjectHub.Models;

namespace ProjectHub.Tests;

public class DiscoveryTests
{
    /// <summary>
    /// Each case puts its marker files into root/p and scans root. With a solution and a project
    /// file the type is .NET and the name comes from B.sln. package.json outranks CMakeLists.txt. A
    /// Swift project is named Game after its xcodeproj, not after the folder.
    /// </summary>
    [Theory]
    [InlineData(".NET", "B", "B.sln", "A.csproj")]
    [InlineData("Node", "p", "package.json", "CMakeLists.txt")]
    [InlineData("Python", "p", "requirements.txt", "pyproject.toml")]
    [InlineData("Swift", "Game", "Game.xcodeproj/project.pbxproj")]
    [InlineData("Unity", "p", "ProjectSettings/ProjectSettings.asset")]
    [InlineData("Git", "p", ".git/HEAD")]
    public async Task MarkerPriority_DecidesTypeAndName(string expectedType, string expectedName, params string[] files)
    {
        using var temp = new TempFolder();
        temp.Files("root/p", files);

        var found = Assert.Single(await new ProjectDiscoveryService().DiscoverProjectsAsync(Path.Combine(temp.Path, "root")));

        Assert.Equal(expectedType, found.ProjectType);
        Assert.Equal(expectedName, found.Name);
        // For Python, pyproject.toml is the preferred file to open even when requirements.txt is
        // present.
        if (expectedType == "Python")
        {
            Assert.EndsWith("pyproject.toml", found.PreferredOpenPath);
        }
    }

    [Fact]
    public async Task SkippedFolders_NestedProjects_AndMaxDepth_AreLeftOut()
    {
        using var temp = new TempFolder();
        var root = temp.Files("root",
            "app/package.json",
            "app/packages/inner/package.json",
            "node_modules/lib/package.json",
            "tools/build/x/package.json",
            "a/b/deep/requirements.txt");
        var reports = new List<ProjectDiscoveryProgress>();

        // maxDepth 2 keeps tools/build/x and a/b/deep out of reach, node_modules is skipped, and
        // app/packages/inner lies inside an already found project, which leaves only app.
        // SyncProgress records each report at once, so the last one, 5 folders and 1 project, is
        // already there when the await returns.
        var found = await new ProjectDiscoveryService().DiscoverProjectsAsync(root, maxDepth: 2, progress: new SyncProgress(reports));

        Assert.Equal(["app"], found.Select(project => project.Name));
        Assert.Equal(new ProjectDiscoveryProgress(5, 1), reports[^1]);
        // Scanning from a, deep is only two levels down and is found with the default depth.
        Assert.Equal("deep", Assert.Single(await new ProjectDiscoveryService().DiscoverProjectsAsync(Path.Combine(root, "a"))).Name);
    }

    [Fact]
    public void LanguageDetection_MapsExtensions_OrSaysUnknown()
    {
        using var temp = new TempFolder();
        var project = temp.Files("p", "src/Program.cs", "web/site.css", "web/app.ts", "native/lib.h", "README");
        var detector = new LanguageDetectionService();

        // README has no extension and adds nothing; the expected list is in ordinal order, which
        // puts C# before C/C++.
        Assert.Equal(["C#", "C/C++", "JavaScript/TypeScript", "Web"], detector.DetectLanguages(project));
        // A folder holding only unmapped files and a folder that does not exist both give Unknown.
        Assert.Equal(["Unknown"], detector.DetectLanguages(temp.Files("empty", "notes.txt")));
        Assert.Equal(["Unknown"], detector.DetectLanguages(Path.Combine(temp.Path, "missing")));
    }

    [Fact]
    public void ImportDialog_CountsFollowTicks_AndNothingTickedImportsNothing()
    {
        var viewModel = new ImportProjectsViewModel("/r", [new DiscoveredProjectModel { Name = "a", Path = "/r/a" }, new DiscoveredProjectModel { Name = "b", Path = "/r/x/b" }]);
        var results = new List<ImportProjectsDialogResult>();
        viewModel.Completed += (_, result) => results.Add(result);
        Assert.Equal(("Import Selected (2)", "Cancel", "x/b"), (viewModel.ImportButtonText, viewModel.CancelButtonText, viewModel.Items[1].RootRelativePath));

        // With nothing ticked, ImportSelected raises no Completed event.
        viewModel.DeselectAllCommand.Execute(null);
        viewModel.ImportSelectedCommand.Execute(null);
        Assert.Equal("Import Selected (0)", viewModel.ImportButtonText);
        Assert.Empty(results);

        viewModel.Items[1].IsSelected = true;
        Assert.Equal("Import Selected (1)", viewModel.ImportButtonText);
        viewModel.ImportSelectedCommand.Execute(null);
        // Completed can fire more than once: the confirmed result holds only b, and Cancel gives
        // an unconfirmed, empty result.
        viewModel.CancelCommand.Execute(null);

        Assert.True(results[0].IsConfirmed);
        Assert.Equal("b", Assert.Single(results[0].SelectedProjects).Name);
        Assert.False(results[1].IsConfirmed);
        Assert.Empty(results[1].SelectedProjects);
    }

    [Fact]
    public void ImportDialog_WithNothingFound_ShowsEmptyStateAndClose()
    {
        var viewModel = new ImportProjectsViewModel("/r", []);

        Assert.True(viewModel.IsEmptyStateVisible);
        Assert.Equal("Close", viewModel.CancelButtonText);
    }

    /// <summary>
    /// Records reports synchronously, unlike Progress&lt;T&gt;, which posts them to a captured
    /// context and could deliver them late.
    /// </summary>
    private sealed class SyncProgress(List<ProjectDiscoveryProgress> reports) : IProgress<ProjectDiscoveryProgress>
    {
        public void Report(ProjectDiscoveryProgress value) => reports.Add(value);
    }
}
