// Registers the art types with Resources, so that loading one gives a blank placeholder.
namespace UnityEngine
{
#pragma warning disable CA2255 // the engine stand-in registers its art types when it loads
    internal static class ArtTypes
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Register()
        {
            foreach (var t in new[] { typeof(Sprite), typeof(Texture), typeof(Texture2D), typeof(Material), typeof(Shader), typeof(Font), typeof(AudioClip),
                typeof(Mesh), typeof(RenderTexture), typeof(AnimationClip), typeof(RuntimeAnimatorController) })
                Resources.s_ArtTypes.Add(t);
        }
    }
}
