// Stand-in for the Unity engine, which renders nothing: renderers, meshes, materials, the camera and
// the sphere collider, as data the project reads and writes. Written from the project's callers.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<int, Vector4> _values = new Dictionary<int, Vector4>();

        public Material(Shader shader) { name = shader != null ? shader.name : ""; }
        public Material(Material source) { name = source.name; foreach (var kv in source._values) _values[kv.Key] = kv.Value; }

        /// <summary>
        /// Here a property exists only once it has been set on this material; in Unity, HasProperty
        /// reports whether the shader declares it.
        /// </summary>
        public bool HasProperty(int id) => _values.ContainsKey(id);
        public bool HasProperty(string n) => HasProperty(Shader.PropertyToID(n));
        /// <summary>
        /// An unset property reads as 0 here, where Unity returns the value the material took from
        /// the shader's default.
        /// </summary>
        public float GetFloat(int id) => _values.TryGetValue(id, out var v) ? v.x : 0f;
        public float GetFloat(string n) => GetFloat(Shader.PropertyToID(n));
        public void SetFloat(int id, float value) => _values[id] = new Vector4(value, 0f, 0f, 0f);
        public void SetFloat(string n, float value) => SetFloat(Shader.PropertyToID(n), value);
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, Vector4> values = new Dictionary<int, Vector4>();

        public void Clear() => values.Clear();
        public void SetFloat(int id, float value) => values[id] = new Vector4(value, 0f, 0f, 0f);
        public void SetVector(int id, Vector4 value) => values[id] = value;
        public float GetFloat(int id) => values.TryGetValue(id, out var v) ? v.x : 0f;
        public float GetFloat(string n) => GetFloat(Shader.PropertyToID(n));
        public Vector4 GetVector(int id) => values.TryGetValue(id, out var v) ? v : default;
        public Vector4 GetVector(string n) => GetVector(Shader.PropertyToID(n));
    }

    public class Mesh : Object
    {
        readonly List<string> _shapes = new List<string>();

        public int blendShapeCount => _shapes.Count;
        public string GetBlendShapeName(int index) => _shapes[index];
        public int GetBlendShapeIndex(string shapeName) => _shapes.IndexOf(shapeName);

        // Frames of one shape share its name; the stand-in keeps the names only.
        public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            if (!_shapes.Contains(shapeName)) _shapes.Add(shapeName);
        }
    }

    // Visible while enabled and active in the hierarchy: the host hides a LOD by deactivating it.
    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials = new Material[0];
        readonly MaterialPropertyBlock _block = new MaterialPropertyBlock();

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        /// <summary>
        /// Unity's isVisible depends on whether some camera renders the renderer; this stub does no
        /// culling and checks only the enabled flag, the scene and the active state.
        /// </summary>
        public bool isVisible => m_Enabled && gameObject.scene != null && gameObject.activeInHierarchy;

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.values.Clear();
            foreach (var kv in _block.values) dest.values[kv.Key] = kv.Value;
        }

        public void SetPropertyBlock(MaterialPropertyBlock source)
        {
            _block.values.Clear();
            if (source != null) foreach (var kv in source.values) _block.values[kv.Key] = kv.Value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] Mesh m_Mesh;
        [SerializeField] float[] m_Weights = new float[0];

        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }

        public float GetBlendShapeWeight(int index) => index >= 0 && index < m_Weights.Length ? m_Weights[index] : 0f;

        public void SetBlendShapeWeight(int index, float value)
        {
            if (m_Mesh == null || index < 0 || index >= m_Mesh.blendShapeCount) return;
            if (m_Weights.Length < m_Mesh.blendShapeCount) System.Array.Resize(ref m_Weights, m_Mesh.blendShapeCount);
            m_Weights[index] = value;
        }
    }

    // A physical camera: the vertical field of view follows from the focal length and sensor height.
    public sealed class Camera : Behaviour
    {
        public float focalLength = 20.78461f;
        public Vector2 sensorSize = new Vector2(36f, 24f);
        public float focusDistance = 10f;
        public float aperture = 16f;

        public float fieldOfView
        {
            get => 2f * Mathf.Atan2(sensorSize.y * 0.5f, focalLength) * Mathf.Rad2Deg;
            set => focalLength = sensorSize.y * 0.5f / Mathf.Tan(value * 0.5f * Mathf.Deg2Rad);
        }

        // The first enabled camera on an active object tagged MainCamera.
        public static Camera main
        {
            get
            {
                foreach (var go in World.SceneObjects())
                    if (go.activeInHierarchy && go.tag == "MainCamera")
                        foreach (var c in go.components)
                            if (c is Camera cam && cam.enabled) return cam;
                return null;
            }
        }
    }

    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
    }

    public sealed class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        // The ray against the sphere in world space (centre and radius through the transform).
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            var s = transform.lossyScale;
            float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
            var oc = ray.origin - transform.TransformPoint(center);
            float b = Vector3.Dot(oc, ray.direction);
            float c = Vector3.Dot(oc, oc) - r * r;
            float disc = b * b - c;
            if (disc < 0f) return false;
            float sq = Mathf.Sqrt(disc);
            float t = -b - sq;
            if (t < 0f) t = -b + sq;
            if (t < 0f || t > maxDistance) return false;
            // Only distance and point are filled here, while Unity also fills the normal, the
            // collider and the other hit data.
            hitInfo.distance = t;
            hitInfo.point = ray.GetPoint(t);
            return true;
        }
    }
}
