namespace SBGItems;

/// <summary>Shared ids, opened with <c>using static</c> where they are read; none are read yet.</summary>
internal static class Ids
{
}
