// Stand-in for LitJson: the game only imports the namespace (`using LitJson;`) and uses nothing from it.
namespace LitJson { internal static class LitJsonNamespace { } }
