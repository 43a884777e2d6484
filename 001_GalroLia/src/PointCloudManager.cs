using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;

public class PointCloudManager : MonoBehaviour
{
    private float scale = 1f;

    const int limitPoints = 65000;

    [DllImport("opengl32.dll", EntryPoint = "glEnable")]
    public static extern void glEnable(uint cap);

    private const uint GL_VERTEX_PROGRAM_POINT_SIZE = 34370;
    private const uint GL_POINT_SMOOTH = 0x0B10;

    private const string LibGLPath = "opengl32.dll";

    public string dataPath;
    public Material matVertex;

    private bool mIsOpenGL;

    void OnPreRender()
    {
            // for non-square point sprites, enable also this code line (see http://forum.unity3d.com/threads/15891-Non-square-point-sprites?p=104931#post104931 )
        if (mIsOpenGL) {
            glEnable(GL_VERTEX_PROGRAM_POINT_SIZE);
            glEnable(GL_POINT_SMOOTH);
        }
    }

    void OnEnable()
    {
        #if UNITY_IOS && !UNITY_EDITOR
        mIsOpenGL = SystemInfo.graphicsDeviceVersion.Contains("OpenGL ES");
        #else
        mIsOpenGL = SystemInfo.graphicsDeviceVersion.Contains("OpenGL");
        #endif
        if (!mIsOpenGL) {
            Debug.LogWarning("Unity is not using OpenGL. To use OpenGL in unity start it like this: ''C:/yourUnityPath/Unity.exe'' -force-opengl");
        }
        if (matVertex == null)
        {
            RenraVo.SimpleUi.Util.FileX vertexMaterial = new RenraVo.SimpleUi.Util.FileX("BrisaLio/PointCloudRenderer/VertexColor.mat", false);
            matVertex = RenraVo.SimpleUi.Util.IO.loadAsset<Material>(vertexMaterial);
        }

        if(dataPath != null)
        {
            GameObject cloud = this.loadPointCloud(dataPath);
        }
    }


    public GameObject loadPointCloud(string pointCloudPath)
    {
        if (!File.Exists(pointCloudPath))
        {
            Debug.LogError("File '" + pointCloudPath + "' could not be found");
        }
        else
        {
            string extension = Path.GetExtension(pointCloudPath).ToLower();
            if (extension.Equals(".ply")) { 
                return this.loadPLY(pointCloudPath);
            } else
            {
                Debug.LogError("Pointcloud of type " + extension + " not supported!");
            }
        }
        return null;
    }

    private GameObject loadPLY(string dPath)
    {
        using (StreamReader sr = new StreamReader(dPath))
        {
        string input;
        string[] coords;

        //detect header
        int tmpCountdown = 0;
        while (true)
        {
            input = sr.ReadLine();
            if (input == null || input.Contains("end_header"))
            {
                break;
            }

            if (tmpCountdown++ > 20)
            {
                Debug.LogWarning("no header found in ply file");
                break;
            }
        }
        
        //read vertices
        List<Vector3> points = new List<Vector3>();
        List<Color32> colors = new List<Color32>();
        while (!sr.EndOfStream)
        {
            input = sr.ReadLine();
            coords = input.Split();

            //parse position data
            Vector3 v = new Vector3((float.Parse(coords[0], CultureInfo.InvariantCulture)*scale), (-float.Parse(coords[1], CultureInfo.InvariantCulture)*scale), (float.Parse(coords[2], CultureInfo.InvariantCulture)*scale));
            points.Add(v);

            //parse color data
            if(coords.Length == 4) // 1 color channel: greyscale value
            {
                float grey = float.Parse(coords[3])/255f;
                colors.Add(new Color(grey, grey, grey));
            } else if (coords.Length == 6) // 3 color channels
            {
                float r = float.Parse(coords[3])/255f;
                float g = float.Parse(coords[4])/255f;
                float b = float.Parse(coords[5])/255f;
                colors.Add(new Color(r,g,b));
            } else
            {
                Debug.LogWarning("unknown line=" + input);
                colors.Add(Color.white);
            }
            
        }

        string fileName = Path.GetFileNameWithoutExtension(dPath);
        return newPointCloud(fileName, points, colors);
        }
    }

    public GameObject newPointCloud(string cloudName, List<Vector3> points, List<Color32> colors)
    {
        int pointsCount = points.Count;
        int groupsCount = Mathf.CeilToInt(pointsCount * 1f / limitPoints*1.0f);


        GameObject mainGroup = new GameObject(cloudName);

        int Offset;
        for (int i = 0; i < groupsCount - 1; i++)
        {
            Offset = i * limitPoints;
            mainGroup.aEx_addChild(newSubGroup(points, colors, Offset, limitPoints), false);
        }
        if (groupsCount > 0)
        {
            Offset = (groupsCount - 1)*limitPoints;
            int groupSize = pointsCount - (groupsCount - 1) * limitPoints;
            mainGroup.aEx_addChild(newSubGroup(points, colors, Offset, groupSize),false);
        }

        return mainGroup;
    }

    private GameObject newSubGroup(List<Vector3> points, List<Color32> colors, int Offset, int groupSize)
    {        
        GameObject tmpMesh = new GameObject("part" + Offset);
        {
            tmpMesh.AddComponent<MeshFilter>();
            tmpMesh.AddComponent<MeshRenderer>();
            tmpMesh.GetComponent<Renderer>().material = matVertex;

            Mesh mesh1 = new Mesh();

            Vector3[] vertices = new Vector3[groupSize];
            int[] indecies = new int[groupSize];
            Color32[] myColors = new Color32[groupSize];

            for (int i = 0; i < groupSize; i++)
            {
                vertices[i] = points[Offset + i];
                indecies[i] = i;
                myColors[i] = colors[Offset + i];
            }
            
            mesh1.vertices = vertices;
            mesh1.colors32 = myColors;

            mesh1.SetIndices(indecies, MeshTopology.Points, 0);
            mesh1.uv = new Vector2[groupSize];
            mesh1.normals = new Vector3[groupSize];

            tmpMesh.GetComponent<MeshFilter>().sharedMesh = mesh1;
        }
        
        return tmpMesh;
    }
}
