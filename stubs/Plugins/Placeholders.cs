// Stands in for DOTween (DG.Tweening) and the store plugin (Stores): src/ imports both namespaces but uses nothing in them.
namespace DG.Tweening
{
    // Placeholder so that `using DG.Tweening;` compiles; a namespace without a type does not exist for the compiler.
    internal static class Placeholder { }
}

namespace Stores
{
    // Placeholder so that `using Stores;` compiles.
    internal static class Placeholder { }
}
