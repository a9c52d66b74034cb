// Placeholders: the namespaces that first-commit files import (ZGameRuntime, ZGameSettings...) while every type they name is global.
namespace ZFramework { static class NamespaceAnchor {} }
namespace ZGame { static class NamespaceAnchor {} }
namespace ZGame.Message { static class NamespaceAnchor {} }
