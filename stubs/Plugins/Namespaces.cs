// Stand-in for outside packages that the scripts name only in `using` lines (GorillaGraph, LeaderboardsModule, SyberioAssets, SyberioConverter, SyberioGL, TK_AssetManagement).
// A namespace from a referenced assembly is visible only when that assembly declares a type in it,
// so each holds one internal marker class that the game cannot see.

namespace GorillaGraph
{
	internal static class NamespaceMarker
	{
	}
}

namespace LeaderboardsModule
{
	internal static class NamespaceMarker
	{
	}
}

namespace SyberioAssets
{
	internal static class NamespaceMarker
	{
	}
}

namespace SyberioConverter
{
	internal static class NamespaceMarker
	{
	}
}

namespace SyberioGL
{
	internal static class NamespaceMarker
	{
	}
}

namespace TK_AssetManagement
{
	internal static class NamespaceMarker
	{
	}
}
