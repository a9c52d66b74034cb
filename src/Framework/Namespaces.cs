// ZFramework, ZGame and ZGame.Message are imported by first-commit files (ZGameRuntime, ZGameSettings...)
// while every type those files name lives in the global namespace; a using needs the namespace to exist.
namespace ZFramework
{
	/// <summary>Placeholder: keeps the namespace that first-commit files import.</summary>
	static class NamespaceAnchor {}
}

namespace ZGame
{
	/// <summary>Placeholder: keeps the namespace that first-commit files import.</summary>
	static class NamespaceAnchor {}
}

namespace ZGame.Message
{
	/// <summary>Placeholder: keeps the namespace that ZGameSettings imports; no type it names may live here.</summary>
	static class NamespaceAnchor {}
}
