using UnityEngine;

public partial class ShowFlareAtSunPosIn360Img
{
    /** the point of this sphere (SphereGenerator's mesh) that shows the relative position relPos of its equirectangular texture */
    Vector3 get3dPosOf2dCoord(Vector2 relPos)
    {
        // inverse of SphereGenerator.CreateSphere: uv = (u, 1 - v), phi = u * 2 PI, theta = v * PI
        float phi = relPos.x * Mathf.PI * 2f;
        float theta = (1f - relPos.y) * Mathf.PI;
        var dir = new Vector3(-Mathf.Cos(phi) * Mathf.Sin(theta), Mathf.Cos(theta), Mathf.Sin(phi) * Mathf.Sin(theta));
        return transform.TransformPoint(dir * GetComponent<MeshFilter>().sharedMesh.bounds.extents.x);
    }
}
