// Stand-in for the Unity engine's RenderSettings (scene fog settings, kept only).
namespace UnityEngine
{
    public static class RenderSettings
    {
        public static Color fogColor = Color.gray;
    }
}
