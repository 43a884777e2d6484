// Stand-in for UnityEngine.RenderTexture: size and the active target only (nothing is rendered).
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public int depth { get; set; }

        public RenderTexture(int width, int height, int depth) { m_Width = width; m_Height = height; this.depth = depth; }

        public void Release() { }
    }
}
