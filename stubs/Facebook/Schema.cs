// Stand-in for the Facebook developer toolkit: the result types that the upload library reads.
namespace Facebook.Schema
{
    public class video
    {
        public string link { get; set; }
    }

    public class photo
    {
        public string link { get; set; }
    }

    public class video_limits
    {
        public long size { get; set; }
        public int length { get; set; }
    }
}

namespace Facebook.Schema.Enums
{
    public enum ExtendedPermissions
    {
        video_upload
    }

    public enum FileType
    {
        AVI,
        MP4,
        WMV,
        MOV,
        FLV,
        MPEG4,
        MPEG1or2,
        QT_or_MOV
    }
}
