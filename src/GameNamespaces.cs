// The game's own namespaces that scripts open with `using` lines. Everything the game uses is in
// the global namespace, so these are declared empty: a namespace declared in the same assembly is
// enough for the using directives.

namespace Code.Core
{
}

namespace Code.Game.Core
{
}

namespace Bs.Data
{
}

namespace Syberio.Cms
{
}
