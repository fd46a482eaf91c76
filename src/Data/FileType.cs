namespace Dravinor.Data
{
    /// <summary>
    /// Member names are the file extensions (matched ignoring case); Undefined means none.
    /// </summary>
    public enum FileType
    {
        Undefined = 0,
        Jpg,
        Png,
        Tex,
        Image,
        StereoscopicImage,
        Video,
        StereoscopicVideo,
        Mp4,
        Obj,
        Glb,
        Fbx,
        Ply,
        Dae,
        Stl,
        Nii,
        Nrrd,
        Thumbnail
    }
}
