using System;

namespace WorldBuilder.AssetManagment
{
    /// <summary>
    /// The kinds of assets. Each kind is one bit, so that kinds can be combined into a filter
    /// (e.g. Image | ImageCollection | Video); the files spell some kinds in several ways, those names share the value.
    /// </summary>
    [Flags]
    public enum AssetTypes : ulong
    {
        /// <summary>
        /// Unknown is zero, so a test like (x &amp; flag) != 0 never matches it.
        /// </summary>
        Unknown = 0,

        Image = 1UL << 0,
        /// <summary>
        /// An alias is the same value as its main name. Enum.ToString and switch cases can't tell
        /// them apart, so any of the names may be printed.
        /// </summary>
        Image2D = Image,
        Texture = Image,
        PngImage = Image,
        HDRIImage = 1UL << 1,
        Ultimap = 1UL << 2,
        SvgImage = 1UL << 3,
        AvatarTexture = 1UL << 4,
        ImageSequence = 1UL << 5,
        ImageCollection = 1UL << 6,

        Video = 1UL << 7,
        Mp4Video = Video,

        Audio = 1UL << 8,
        WavSound = Audio,
        AudioSource = Audio,

        Model = 1UL << 9,
        Model3D = Model,
        StaticObject = Model,
        GameObject = Model,
        Prefab = Model,
        SYSTEM_PREFAB = Model,
        Visual = Model,
        KnobMesh = Model,
        ObjMesh = 1UL << 10,
        FbxMesh = 1UL << 11,
        GltfMesh = 1UL << 12,

        Material = 1UL << 13,
        CustomMaterial = Material,
        SYSTEM_MATERIAL = Material,
        Skybox = 1UL << 14,
        /// <summary>
        /// Scene is Skybox under another name, not a kind of its own.
        /// </summary>
        Scene = Skybox,

        Script = 1UL << 15,
        ScriptAsset = Script,
        SourceCode = Script,

        Text = 1UL << 16,
        TextObject = Text,
        BuildInText = 1UL << 17,
        Font = 1UL << 18,
        WordCollection = 1UL << 19,

        EmptyObject = 1UL << 20,
        Light = 1UL << 21,
        TriggerZone = 1UL << 22,
        SnapField = 1UL << 23,
        Button = 1UL << 24,
        Slider = 1UL << 25,
        Knob = 1UL << 26,

        CAD = 1UL << 27,
        OtherDocument = 1UL << 28,

        /// <summary>
        /// This is a combined mask, not a kind, so switches over single kinds never match it. Test
        /// it with &amp;.
        /// </summary>
        ImageAssetTypes = Image | HDRIImage | Ultimap | SvgImage | AvatarTexture
    }

    /// <summary>Where an asset comes from.</summary>
    public enum AssetSourceTypes
    {
        Local = 0,
        /// <summary>
        /// LocalDisk is another name for Local. Account is the only other source.
        /// </summary>
        LocalDisk = Local,
        Account = 1
    }
}
