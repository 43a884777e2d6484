/*
 * Managed mirrors of the Assimp library's enums and structs. The public enums choose import
 * options and describe loaded data. Those marked Flags use one bit per value and combine with
 * bitwise OR. The Assimp.Unmanaged structs copy native records field by field, with counts as uint
 * and arrays as IntPtr; their field order and types determine the memory layout used when they are
 * read from native memory.
 */
using System;

namespace Assimp
{
    public enum AnimationBehaviour
    {
        Default = 0,
        Constant = 1,
        Linear = 2,
        Repeat = 3,
    }

    public enum BlendMode
    {
        Default = 0,
        Additive = 1,
    }

    /// <summary>
    /// Not marked Flags, but every value is a power of two, so the values combine with OR in the
    /// same way.
    /// </summary>
    public enum CompileFlags : uint
    {
        Shared = 1u,
        STLport = 2u,
        Debug = 4u,
        NoBoost = 8u,
        SingleThreaded = 16u,
    }

    /// <summary>
    /// Values combine with OR, e.g. StdOut | Debugger is 10.
    /// </summary>
    [Flags]
    public enum DefaultLogStream
    {
        File = 1,
        StdOut = 2,
        StdErr = 4,
        Debugger = 8,
    }

    /// <summary>
    /// Components to leave out combine with OR, e.g. Lights | Cameras is 768.
    /// </summary>
    [Flags]
    public enum ExcludeComponent
    {
        None = 0,
        Normals = 2,
        TangentBasis = 4,
        Colors = 8,
        TexCoords = 16,
        Boneweights = 32,
        Animations = 64,
        Textures = 128,
        Lights = 256,
        Cameras = 512,
        Meshes = 1024,
        Materials = 2048,
    }

    public enum FileIOMode
    {
        Write = 0,
        WriteBinary = 1,
        WriteText = 2,
        Read = 3,
        ReadBinary = 4,
        ReadText = 5,
    }

    public enum LightSourceType
    {
        Undefined = 0,
        Directional = 1,
        Point = 2,
        Spot = 3,
    }

    /// <summary>
    /// Receives each log message together with a user data string.
    /// </summary>
    public delegate void LoggingCallback(string msg, string userData);

    /// <summary>
    /// Seek origin: offsets count from the start, the current position or the end.
    /// </summary>
    public enum Origin
    {
        Set = 0,
        Current = 1,
        End = 2,
    }

    /// <summary>
    /// Each step is one bit and a set of steps is their OR, e.g. Triangulate | GenerateNormals is
    /// 40. None requests no post-processing.
    /// </summary>
    [Flags]
    public enum PostProcessSteps
    {
        None = 0,
        CalculateTangentSpace = 1,
        JoinIdenticalVertices = 2,
        MakeLeftHanded = 4,
        Triangulate = 8,
        RemoveComponent = 16,
        GenerateNormals = 32,
        GenerateSmoothNormals = 64,
        SplitLargeMeshes = 128,
        PreTransformVertices = 256,
        LimitBoneWeights = 512,
        ValidateDataStructure = 1024,
        ImproveCacheLocality = 2048,
        RemoveRedundantMaterials = 4096,
        FixInFacingNormals = 8192,
        SortByPrimitiveType = 32768,
        FindDegenerates = 65536,
        FindInvalidData = 131072,
        GenerateUVCoords = 262144,
        TransformUVCoords = 524288,
        FindInstances = 1048576,
        OptimizeMeshes = 2097152,
        OptimizeGraph = 4194304,
        FlipUVs = 8388608,
        FlipWindingOrder = 16777216,
        SplitByBoneCount = 33554432,
        Debone = 67108864,
    }

    [Flags]
    public enum PrimitiveType : uint
    {
        Point = 1u,
        Line = 2u,
        Triangle = 4u,
        Polygon = 8u,
    }

    public enum PropertyType
    {
        Float = 1,
        String = 3,
        Integer = 4,
        Buffer = 5,
    }

    /// <summary>
    /// Success is 0 and the failure codes are negative.
    /// </summary>
    public enum ReturnCode
    {
        Success = 0,
        Failure = -1,
        OutOfMemory = -3,
    }

    [Flags]
    public enum SceneFlags : uint
    {
        None = 0u,
        Incomplete = 1u,
        Validated = 2u,
        ValidationWarning = 4u,
        NonVerboseFormat = 8u,
        Terrain = 16u,
    }

    public enum ShadingMode
    {
        None = 0,
        Flat = 1,
        Gouraud = 2,
        Phong = 3,
        Blinn = 4,
        Toon = 5,
        OrenNayar = 6,
        Minnaert = 7,
        CookTorrance = 8,
        NoShading = 9,
        Fresnel = 10,
    }

    [Flags]
    public enum TextureFlags
    {
        Invert = 1,
        UseAlpha = 2,
        IgnoreAlpha = 4,
    }

    public enum TextureMapping
    {
        FromUV = 0,
        Sphere = 1,
        Cylinder = 2,
        Box = 3,
        Plane = 4,
        Unknown = 5,
    }

    public enum TextureOperation
    {
        Multiply = 0,
        Add = 1,
        Subtract = 2,
        Divide = 3,
        SmoothAdd = 4,
        SignedAdd = 5,
    }

    public enum TextureType : uint
    {
        None = 0u,
        Diffuse = 1u,
        Specular = 2u,
        Ambient = 3u,
        Emissive = 4u,
        Height = 5u,
        Normals = 6u,
        Shininess = 7u,
        Opacity = 8u,
        Displacement = 9u,
        Lightmap = 10u,
        Reflection = 11u,
        Unknown = 12u,
    }

    public enum TextureWrapMode
    {
        Wrap = 0,
        Clamp = 1,
        Mirror = 2,
        Decal = 3,
    }

    /// <summary>
    /// Translation and Scaling are 2D vectors, and Rotation is a single float.
    /// </summary>
    [Serializable]
    public struct UVTransform
    {
        public Vector2D Translation;
        public Vector2D Scaling;
        public float Rotation;
    }

    [Flags]
    public enum UVTransformFlags
    {
        Scaling = 1,
        Rotation = 2,
        Translation = 4,
    }
}

namespace Assimp.Unmanaged
{
    /// <summary>
    /// Channels and MeshChannels point to native arrays whose lengths are given by NumChannels and
    /// NumMeshChannels.
    /// </summary>
    public struct AiAnimation
    {
        public AiString Name;
        /// <summary>
        /// Duration is counted in ticks, and TicksPerSecond converts it to seconds, e.g. 48 ticks
        /// at 24 per second is 2 seconds.
        /// </summary>
        public double Duration;
        public double TicksPerSecond;
        public uint NumChannels;
        public IntPtr Channels;
        public uint NumMeshChannels;
        public IntPtr MeshChannels;
    }

    /// <summary>
    /// Weights points to NumWeights native weight records that belong to this bone.
    /// </summary>
    public struct AiBone
    {
        public AiString Name;
        public uint NumWeights;
        public IntPtr Weights;
        public Matrix4x4 OffsetMatrix;
    }

    /// <summary>
    /// Aspect is width divided by height, and the two clip planes bound the visible depth range.
    /// </summary>
    public struct AiCamera
    {
        public AiString Name;
        public Vector3D Position;
        public Vector3D Up;
        public Vector3D LookAt;
        public float HorizontalFOV;
        public float ClipPlaneNear;
        public float ClipPlaneFar;
        public float Aspect;
    }
}
