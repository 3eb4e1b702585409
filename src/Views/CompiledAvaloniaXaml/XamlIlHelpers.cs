using Avalonia.Data.Core;
using ProjectHub.Models;

namespace ProjectHub.Views.CompiledAvaloniaXaml;

/// <summary>
/// Property descriptions for the compiled bindings of the branch and commit rows in
/// ProjectDetailsWindow.g.cs.
/// </summary>
internal static class XamlIlHelpers
{
    public static IPropertyInfo ItemPropertyInfo_1() =>
        new ClrPropertyInfo(nameof(GitBranch.Name), item => ((GitBranch)item).Name, null, typeof(string));

    public static IPropertyInfo ItemPropertyInfo_2() =>
        new ClrPropertyInfo(nameof(GitCommit.DateDisplay), item => ((GitCommit)item).DateDisplay, null, typeof(string));

    public static IPropertyInfo ItemPropertyInfo_3() =>
        new ClrPropertyInfo(nameof(GitCommit.Author), item => ((GitCommit)item).Author, null, typeof(string));

    public static IPropertyInfo ItemPropertyInfo_4() =>
        new ClrPropertyInfo(nameof(GitCommit.Subject), item => ((GitCommit)item).Subject, null, typeof(string));
}
