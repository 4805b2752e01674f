/*
 * Serializes and rebuilds an XR rotary knob, whose turning part is a loaded model prefab, a
 * generated red block, or an existing scene object borrowed by guid. Awake and
 * AfterDeserialization both call InitKnob, which clears the children, creates the KnobVisuals
 * pivot, ensures an XRKnob and builds the handle for the current KnobType. Position and scale go
 * on KnobVisuals, rotation on the handle beneath it, and the XRKnob always turns KnobVisuals. The
 * Change methods update a saved field and the live XRKnob or transform together, so saved state
 * and scene stay in step.
 */
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR.Content.Interaction;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core.Components;
using WorldBuilder.DataSetting;
using WorldBuilder.Signals;

/// <summary>
/// Opt-in serialization means only the JsonProperty fields are saved; the XRKnob, transforms and
/// mesh parts are runtime-only and InitKnob rebuilds them.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class KnobData : DataComponentBase
{
    [JsonProperty("Value")] private float m_Value;
    [JsonIgnore] public float Value => m_Value;
    
    /// <summary>
    /// Carries the knob value out as a float signal; ChangeValue sends to it and
    /// AfterDeserialization calls its Setup.
    /// </summary>
    [JsonProperty("ValueSignalConnector")] private SignalConnector m_ValueSignalConnector = new SignalConnector(SignalTypes.Unknown, SignalTypes.Float);
    [JsonIgnore] public SignalConnector ValueSignalConnector => m_ValueSignalConnector;
    
    [JsonProperty("MinAngle")] private float m_MinAngle = -90.0f;
    [JsonIgnore] public float MinAngle => m_MinAngle;
    
    [JsonProperty("MaxAngle")] private float m_MaxAngle = 90.0f;
    [JsonIgnore] public float MaxAngle => m_MaxAngle;
    
    [JsonProperty("AngleIncrement")] private float m_AngleIncrement;
    [JsonIgnore] public float AngleIncrement => m_AngleIncrement;

    /// <summary>
    /// Holding the empty-guid string rather than null lets InitKnob reach SetDefaultModel through
    /// the normal parse path.
    /// </summary>
    [JsonProperty("ModelAssetGuid")] private string m_ModelAssetGuid = System.Guid.Empty.ToString();
    [JsonIgnore] public string ModelAssetGuid => m_ModelAssetGuid;
    
    [JsonProperty("ModelPosition")] private Vector3 m_ModelPosition = Vector3.zero;
    [JsonIgnore] public Vector3 ModelPosition => m_ModelPosition;
    
    [JsonProperty("ModelRotation")] private Vector3 m_ModelRotation = Vector3.zero;
    [JsonIgnore] public Vector3 ModelRotation => m_ModelRotation;
    
    [JsonProperty("ModelScale")] private Vector3 m_ModelScale = Vector3.one;
    [JsonIgnore] public Vector3 ModelScale => m_ModelScale;

    [JsonProperty("ObjectGuid")] private string m_ObjectGuid = "";
    [JsonIgnore] public string ObjectGuid => m_ObjectGuid;

    [System.Serializable]
    public enum KnobTypes
    {
        Asset,
        Object
    }

    [JsonProperty("KnobType")] private KnobTypes m_KnobType;
    [JsonIgnore] public KnobTypes KnobType => m_KnobType;
    
    [JsonIgnore] private XRKnob m_XRKnob;

    /// <summary>
    /// Set only by SetDefaultModel; they stay unset for prefab and object handles.
    /// </summary>
    [JsonIgnore] private MeshFilter m_MeshFilter;
    [JsonIgnore] private MeshRenderer m_MeshRenderer;
    [JsonIgnore] private Transform m_KnobVisualsTransform;
    [JsonIgnore] private Transform m_KnobHandleTransform;

    /// <summary>
    /// Non-null only while a scene object is borrowed as the handle; ReleaseKnobHandle uses it to
    /// detach that object instead of destroying it.
    /// </summary>
    [JsonIgnore] private Transform m_ObjectTransform;

    #region KNOB NAMES
    [JsonIgnore] private const string KNOB_GAME_OBJECT_NAME = "Knob";
    [JsonIgnore] private const string KNOB_VISUALS_GAME_OBJECT_NAME = "KnobVisuals";
    [JsonIgnore] private const string KNOB_HANDLE_GAME_OBJECT_NAME = "KnobHandle";
    #endregion

    /// <summary>
    /// Non-null while the object lookup is still polling, so InitKnob does not start a second
    /// poller.
    /// </summary>
    [JsonIgnore] private Coroutine m_SetObjectCoroutine;

    private void Awake()
    {
        InitKnob();
    }

    private void InitKnob()
    {
        // Removes whatever children exist, including a previous KnobVisuals, before the hierarchy
        // is rebuilt.
        foreach (Transform child in transform)
        {
            Destroy(child.gameObject);
        }
        gameObject.name = KNOB_GAME_OBJECT_NAME;
        GameObject knobVisuals = new GameObject();
        knobVisuals.name = KNOB_VISUALS_GAME_OBJECT_NAME;
        m_KnobVisualsTransform = knobVisuals.transform;
        m_KnobVisualsTransform.transform.parent = transform;
        m_KnobVisualsTransform.transform.localPosition= Vector3.zero;
        m_KnobVisualsTransform.transform.localRotation = Quaternion.identity;

        // The kinematic, gravity-free body lets the pivot be moved only by the knob's rotation,
        // never by physics.
        Rigidbody rb = knobVisuals.AddComponent<Rigidbody>();
        rb.useGravity = false;
        rb.interpolation = RigidbodyInterpolation.None;
        rb.collisionDetectionMode = CollisionDetectionMode.Discrete;
        rb.isKinematic = true;

        m_XRKnob = gameObject.GetComponent<XRKnob>();
        if (m_XRKnob == null)
        {
            m_XRKnob = gameObject.AddComponent<XRKnob>();
        }

        // Asset mode builds the handle at once; Object mode polls each frame because the target
        // object may not be registered yet.
        if (m_KnobType == KnobTypes.Asset)
        {
            SetAsset(m_ModelAssetGuid);
        }
        else if (m_KnobType == KnobTypes.Object && m_SetObjectCoroutine == null)
        {
            m_SetObjectCoroutine = StartCoroutine(SetObjectCoroutine());
        }

        // Restricts XR interaction to interaction layer 28, matching the GameObject layer that
        // SetLayer assigns.
        m_XRKnob.interactionLayers = (1 << 28);
    }
    
    //called after deserializing me
    public override void AfterDeserialization()
    {
        // Rebuilds the scene parts from the just-loaded fields before the signal connector is set
        // up.
        InitKnob();

        m_ValueSignalConnector.Setup();
    }

    public override List<string> GetAssetReferences()
    {
        List<string> assetReferences = new List<string>();

        // Returns null rather than an empty list when no usable guid is stored; an unparsable or
        // all-zero guid counts as no reference.
        if(!string.IsNullOrEmpty(m_ModelAssetGuid))
        {
            if(System.Guid.TryParse(m_ModelAssetGuid, out System.Guid parsedGuid) && parsedGuid != System.Guid.Empty)
            {
                assetReferences.Add(m_ModelAssetGuid);
            }
        }

        return assetReferences.Count > 0 ? assetReferences : null;
    }

    public void SetAsset(string modelAssetGuid)
    {
        // Builds the handle from the stored m_ModelAssetGuid; the modelAssetGuid argument is not
        // read. After the handle exists, the saved range, increment and value are pushed to the
        // XRKnob.
        SetAssetModel(m_ModelAssetGuid);
        SetXRKnobHandle(m_KnobVisualsTransform);
        m_XRKnob.SetRotationRange(m_MinAngle, m_MaxAngle);
        m_XRKnob.SetAngleIncrement(m_AngleIncrement);
        m_XRKnob.value = m_Value;

        m_KnobVisualsTransform.localScale = m_ModelScale;
        m_KnobVisualsTransform.localPosition = m_ModelPosition;
    }

    private void SetLocationObjectAsChild(string objectGuid)
    {
        // Asset mode ignores this call, so ChangeObjectGuid only stores the guid until the type is
        // switched to Object.
        if(m_KnobType != KnobTypes.Object) return;

        ObjectIdentifierData detectZoneData = ObjectManager.Instance.GetObjectIdentifierData(objectGuid);
        // An unknown guid returns without touching the current handle; SetObjectCoroutine simply
        // retries next frame.
        if(detectZoneData == null) return;

        ReleaseKnobHandle();

        // The knob root moves to the object's position before reparenting, so the object becomes
        // the handle without jumping.
        transform.position = detectZoneData.transform.position;
        detectZoneData.transform.SetParent(m_KnobVisualsTransform);
        m_KnobHandleTransform = detectZoneData.transform;
        SetXRKnobHandle(m_KnobVisualsTransform);
       
        // Marking the handle as borrowed makes a later ReleaseKnobHandle detach it rather than
        // destroy it.
        m_ObjectTransform = detectZoneData.transform;

        detectZoneData.SetReconstructParent(false);
    }

    public void ChangeValue(float value)
    {
        m_Value = value;
        m_XRKnob.value = value;

        // Pushes the new value out as a float signal; the null-conditional skips this if the
        // connector is null.
        m_ValueSignalConnector?.SetFloat(m_Value, true);
    }
    public void ChangeMinAngle(float angle)
    {
        m_MinAngle = angle;
        // The range is reapplied as a pair, and the stored value is set again so the knob shows it
        // under the new range.
        m_XRKnob.SetRotationRange(m_MinAngle, m_MaxAngle);
        m_XRKnob.value = m_Value;
    }
    public void ChangeMaxAngle(float angle)
    {
        m_MaxAngle = angle;
        m_XRKnob.SetRotationRange(m_MinAngle, m_MaxAngle);
        m_XRKnob.value = m_Value;
    }
    public void ChangeAngleIncrement(float angle)
    {
        m_AngleIncrement = angle;
        m_XRKnob.SetAngleIncrement(m_AngleIncrement);
        m_XRKnob.value = m_Value;
    }

    public void ChangeModelPosition(Vector3 newPosition)
    {
        m_KnobVisualsTransform.localPosition = newPosition;
        m_ModelPosition = newPosition;
    }
    public void ChangeModelRotation(Vector3 newRotation)
    {
        // Any Euler component outside -180..180 rejects the whole change; for example (0, 270, 0)
        // leaves both the handle and the saved rotation unchanged.
        if(newRotation.x < -180.0f || newRotation.x > 180.0f || newRotation.y < -180.0f || newRotation.y > 180.0f || newRotation.z < -180.0f || newRotation.z > 180.0f) return;
        // Rotation goes on the handle, not on KnobVisuals, so the XRKnob's own turning of the
        // pivot does not overwrite it.
        m_KnobHandleTransform.localRotation = Quaternion.Euler(newRotation);
        m_ModelRotation = newRotation;
    }
    public void ChangeModelScale(Vector3 newScale)
    {
        m_KnobVisualsTransform.localScale = newScale;
        m_ModelScale = newScale;
    }

    public void SetAssetModel(string guidString) 
    {
        // Null or empty selects the default model; any other text must be a valid guid, since
        // Guid.Parse throws FormatException otherwise.
        if(string.IsNullOrEmpty(guidString))
        {
            SetAssetModel(System.Guid.Empty); //remove prefab
            return;
        }
        SetAssetModel(System.Guid.Parse(guidString));
    }
    
    /// <summary>
    /// Returns null when it falls back to the default model and an empty string when a prefab was
    /// placed.
    /// </summary>
    public string SetAssetModel(System.Guid modelAssetGuid)
    {
        // Releasing first means every path leaves exactly one handle under KnobVisuals.
        ReleaseKnobHandle();

        if(modelAssetGuid == System.Guid.Empty)
        {
            m_ModelAssetGuid = System.Guid.Empty.ToString();
            SetDefaultModel();
            return null;
        }

        GameObject loadedPrefab = GetObjectFromAssetGuid<GameObject>(modelAssetGuid);
        if(loadedPrefab == null)
        {
            // A guid that loads no prefab is reset to empty, so the saved data no longer points at
            // the missing asset.
            m_ModelAssetGuid = System.Guid.Empty.ToString();
            SetDefaultModel();
            return null;
        }

        GameObject assetHandleInstance = GameObject.Instantiate(loadedPrefab, m_KnobVisualsTransform);
        assetHandleInstance.name = KNOB_HANDLE_GAME_OBJECT_NAME;
        m_KnobHandleTransform = assetHandleInstance.transform;

        m_KnobVisualsTransform.localPosition = m_ModelPosition;
        m_KnobHandleTransform.localRotation = Quaternion.Euler(m_ModelRotation);
        // The handle keeps unit scale because the saved model scale is applied on KnobVisuals
        // instead.
        m_KnobHandleTransform.localScale = Vector3.one;

        Rigidbody rb = m_KnobHandleTransform.gameObject.AddComponent<Rigidbody>();
        rb.useGravity = false;
        rb.interpolation = RigidbodyInterpolation.None;
        rb.collisionDetectionMode = CollisionDetectionMode.Discrete;
        rb.isKinematic = true;
        SetXRKnobHandle(m_KnobVisualsTransform);
        m_XRKnob.value = m_Value;

        m_ModelAssetGuid = modelAssetGuid.ToString();

        // Moves the whole knob, including the new prefab instance, onto layer 28 for XR
        // interaction.
        SetLayer(gameObject, 28);
        return "";
    }

    /// <summary>
    /// Expects any previous handle to be released already, as SetAssetModel does before calling it.
    /// </summary>
    public void SetDefaultModel()
    {
        // A transparent URP Lit material tinted red, created fresh on each call.
        Material mat      = MaterialHelper.CreateURPLitMaterial();
        mat.name          = "ZoneMaterial";
        MaterialHelper.SetSurfaceType(mat, MaterialHelper.SurfaceType.Transparent);
        mat.SetColor("_BaseColor", Color.red);
            
        GameObject knobHandle = new GameObject(KNOB_HANDLE_GAME_OBJECT_NAME);
        knobHandle.transform.parent = m_KnobVisualsTransform;
        m_KnobHandleTransform = knobHandle.transform;
        m_MeshFilter = knobHandle.AddComponent<MeshFilter>();
        m_MeshRenderer = knobHandle.AddComponent<MeshRenderer>();

        m_KnobVisualsTransform.localPosition = m_ModelPosition;
        m_KnobHandleTransform.localRotation = Quaternion.Euler(m_ModelRotation);
        m_KnobHandleTransform.localScale = Vector3.one;
        m_KnobHandleTransform.localPosition = Vector3.zero;

        m_MeshFilter.sharedMesh = GenerateHandle();
        m_MeshRenderer.sharedMaterial = mat;
        // Added after the mesh is assigned, so the collider can size itself to the generated
        // handle mesh.
        knobHandle.AddComponent<BoxCollider>();
        Rigidbody rb = m_KnobHandleTransform.gameObject.AddComponent<Rigidbody>();
        rb.useGravity = false;
        rb.interpolation = RigidbodyInterpolation.None;
        rb.collisionDetectionMode = CollisionDetectionMode.Discrete;
        rb.isKinematic = true;

        SetXRKnobHandle(m_KnobVisualsTransform);
        m_XRKnob.value = m_Value;

        SetLayer(gameObject, 28);
    }
    
    public void ChangeKnobType(KnobTypes knobType)
    {
        m_KnobType = knobType;
        // Switching to Asset releases a borrowed object, which is detached with its world pose
        // kept. Switching to Object replaces the current handle only if the object is found, and
        // does not retry.
        if (knobType == KnobTypes.Asset)
        {
            SetAsset(m_ModelAssetGuid);
        }
        else if (knobType == KnobTypes.Object)
        {
            SetLocationObjectAsChild(m_ObjectGuid);
        }
    }
    public void ChangeObjectGuid(System.Guid id)
    {
        m_ObjectGuid = id.ToString();
        SetLocationObjectAsChild(m_ObjectGuid);
    }

    /// <summary>
    /// Merges a flat 0.25 x 0.1 x 0.25 base with a 0.1 cube shifted 0.15 along z. The cube then
    /// spans z 0.10..0.20 against the base's -0.125..0.125, so it overlaps by 0.025 and sticks out
    /// as a grip.
    /// </summary>
    private Mesh GenerateHandle()
    {
        Mesh newMesh = new Mesh();

        Mesh knobMesh = GenerateCubeMesh(0.25f, 0.1f, 0.25f);
        Mesh knobHandleMesh = GenerateCubeMesh(0.1f, 0.1f, 0.1f);

        List<Vector3> combineVertices = new List<Vector3>();
        List<Vector3> combineNormals = new List<Vector3>();
        List<int> combineIndices = new List<int>();

        int[] knobIndices = knobMesh.GetIndices(0);

        combineVertices.AddRange(knobMesh.vertices);
        combineNormals.AddRange(knobMesh.normals);
        combineIndices.AddRange(knobIndices);

        for (int i = 0; i < knobHandleMesh.vertices.Length; i++)
        {
            Vector3 currentVertice = knobHandleMesh.vertices[i];
            currentVertice.z += 0.15f;
            combineVertices.Add(currentVertice);
        }

        combineNormals.AddRange(knobHandleMesh.normals);

        int[] handleIndices = knobHandleMesh.GetIndices(0);
        foreach (var i in handleIndices)
        {
            int currentIndice = i;
            // The base cube has 24 vertices, so the grip's indices start at 24 to address its own
            // vertices in the merged list.
            currentIndice += 24;
            combineIndices.Add(currentIndice);
        }

        newMesh.vertices = combineVertices.ToArray();
        newMesh.normals = combineNormals.ToArray();
        newMesh.triangles = combineIndices.ToArray();

        return newMesh;
    }
    private Mesh GenerateCubeMesh(float width, float height, float depth)
    {
        float w = width / 2.0f;
        float h = height / 2.0f;
        float d = depth / 2.0f;

        // Negative sizes are mirrored to positive half-extents, so a size of -0.2 builds the same
        // cube as 0.2.
        if (width < 0.0f) w *= -1;
        if (height < 0.0f) h *= -1;
        if (depth < 0.0f) d *= -1;


        // Each face has its own four corners (24 vertices, not 8), so every face can carry its own
        // flat normal.
        Vector3 p0 = new Vector3(-w, h, -d); Vector3 p1 = new Vector3(w, h, -d); Vector3 p2 = new Vector3(w, -h, -d); Vector3 p3 = new Vector3(-w, -h, -d);
        Vector3 p4 = new Vector3(-w, h, d); Vector3 p5 = new Vector3(-w, -h, d); Vector3 p6 = new Vector3(w, -h, d); Vector3 p7 = new Vector3(w, h, d);
        Vector3 p8 = new Vector3(w, h, -d); Vector3 p9 = new Vector3(w, h, d); Vector3 p10 = new Vector3(w, -h, d); Vector3 p11 = new Vector3(w, -h, -d);
        Vector3 p12 = new Vector3(-w, h, d); Vector3 p13 = new Vector3(-w, h, -d); Vector3 p14 = new Vector3(-w, -h, -d); Vector3 p15 = new Vector3(-w, -h, d);
        Vector3 p16 = new Vector3(-w, h, d); Vector3 p17 = new Vector3(w, h, d); Vector3 p18 = new Vector3(w, h, -d); Vector3 p19 = new Vector3(-w, h, -d);
        Vector3 p20 = new Vector3(-w, -h, d); Vector3 p21 = new Vector3(-w, -h, -d); Vector3 p22 = new Vector3(w, -h, -d); Vector3 p23 = new Vector3(w, -h, d);

        Vector3[] vertices = {
            p0, p1, p2, p3, p4, p5, p6, p7,
            p8, p9, p10, p11, p12, p13, p14, p15,
            p16, p17, p18, p19, p20, p21, p22, p23
    };

        int[] triangles = {
            0, 1, 2, 2, 3, 0, // Front
			4, 5, 6, 6, 7, 4, // Back
			8, 9, 10, 10, 11, 8, // Left
            12, 13, 14, 14, 15, 12, // Right
            16, 17, 18, 18, 19, 16, // Top
			20, 21, 22, 22, 23, 20, // Bottom
		};

        // The normals follow the vertex order in groups of four: -z, +z, +x, -x, +y, then -y.
        Vector3 n0 = new Vector3(0.0f, 0.0f, -1.0f); Vector3 n1 = new Vector3(0.0f, 0.0f, -1.0f); Vector3 n2 = new Vector3(0.0f, 0.0f, -1.0f);
        Vector3 n3 = new Vector3(0.0f, 0.0f, -1.0f); Vector3 n4 = new Vector3(0.0f, 0.0f, 1.0f); Vector3 n5 = new Vector3(0.0f, 0.0f, 1.0f);
        Vector3 n6 = new Vector3(0.0f, 0.0f, 1.0f); Vector3 n7 = new Vector3(0.0f, 0.0f, 1.0f); Vector3 n8 = new Vector3(1.0f, 0.0f, 0.0f);
        Vector3 n9 = new Vector3(1.0f, 0.0f, 0.0f); Vector3 n10 = new Vector3(1.0f, 0.0f, 0.0f); Vector3 n11 = new Vector3(1.0f, 0.0f, 0.0f);
        Vector3 n12 = new Vector3(-1.0f, 0.0f, 0.0f); Vector3 n13 = new Vector3(-1.0f, 0.0f, 0.0f); Vector3 n14 = new Vector3(-1.0f, 0.0f, 0.0f);
        Vector3 n15 = new Vector3(-1.0f, 0.0f, 0.0f); Vector3 n16 = new Vector3(0.0f, 1.0f, 0.0f); Vector3 n17 = new Vector3(0.0f, 1.0f, 0.0f);
        Vector3 n18 = new Vector3(0.0f, 1.0f, 0.0f); Vector3 n19 = new Vector3(0.0f, 1.0f, 0.0f); Vector3 n20 = new Vector3(0.0f, -1.0f, 0.0f);
        Vector3 n21 = new Vector3(0.0f, -1.0f, 0.0f); Vector3 n22 = new Vector3(0.0f, -1.0f, 0.0f); Vector3 n23 = new Vector3(0.0f, -1.0f, 0.0f);

        Vector3[] normals = {
            n0, n1, n2, n3, n4, n5, n6, n7,
            n8, n9, n10, n11, n12, n13, n14, n15,
            n16, n17, n18, n19, n20, n21, n22, n23
        };

        Mesh newMesh = new Mesh
        {
            vertices = vertices,
            triangles = triangles,
            normals = normals
        };

        return newMesh;
    }


    private void SetXRKnobHandle(Transform t)
    {
        m_XRKnob.SetHandle(t);
    }

    private void ReleaseKnobHandle()
    {
        // Safe to call with no handle. A borrowed object is unparented with its world pose kept; a
        // handle this class created is destroyed.
        if(m_KnobHandleTransform == null) return;
        if(m_KnobHandleTransform == m_ObjectTransform)
        {
            m_KnobHandleTransform.SetParent(null, true);
            m_ObjectTransform = null;
        }
        else
        {
            Destroy(m_KnobHandleTransform.gameObject);
        }
        m_KnobHandleTransform = null;
    }

    private IEnumerator SetObjectCoroutine()
    {
        // Retries once per frame and ends only when SetLocationObjectAsChild has claimed the
        // object; a guid that never resolves keeps it running.
        while (m_ObjectTransform == null)
        {
            SetLocationObjectAsChild(m_ObjectGuid);
            yield return null;
        }
        // Clearing the field lets a later InitKnob start a new poll.
        m_SetObjectCoroutine =  null;
    }

    private void SetLayer(GameObject go, int layer)
    {
        // Depth-first recursion that puts the object and all its descendants on the given layer.
        go.layer = layer;
        int count = go.transform.childCount;
        for(int i = 0; i < count; ++i)
        {
            GameObject childGO = go.transform.GetChild(i).gameObject;
            SetLayer(childGO, layer);
        }
    }
}
