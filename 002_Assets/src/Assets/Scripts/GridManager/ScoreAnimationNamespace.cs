// The namespace ScoreAnimation is only imported by the game's files (nothing in it is used); this keeps the import valid.
namespace ScoreAnimation
{
    internal static class ScoreAnimationNamespace
    {
    }
}
