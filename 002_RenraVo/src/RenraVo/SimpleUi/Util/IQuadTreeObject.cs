using UnityEngine;

namespace RenraVo.SimpleUi.Util
{
    /// <summary>
    /// Interface that defines any class on the QuadTree implementing it.
    /// </summary>
    public interface IQuadTreeObject
    {
        /// <summary>
        /// Returns the position of this object on the scene.
        /// </summary>
        /// <returns> The position of this object on the scene (Vector2)</returns>
        Vector2 GetPosition();
    }
}
