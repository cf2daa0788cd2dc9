using System.Reflection;

namespace DataMover.Core.Services;

public static class UpdateChecker
{
    /// <summary>The running program's version, such as 1.0.0.</summary>
    public static string CurrentVersion =>
        (Assembly.GetEntryAssembly() ?? typeof(UpdateChecker).Assembly).GetName().Version?.ToString(3) ?? "0.0.0";
}
