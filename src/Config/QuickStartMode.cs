namespace Companion.Config;

/// <summary>
/// The settings dropdown shows these names, and the texts name them as |LastRun| and |Random|.
/// </summary>
public enum QuickStartMode
{
    LastRun,
    Random
}
