// Stand-in for the object-store client of the Aliyun.OSS SDK, which no registry here serves; only
// the members VelbeDor calls. The endpoint is a folder on this machine, a bucket is a folder in it
// and an object is a file. Objects are written only by appending at their current length, so every
// object this store holds is appendable; the credentials are not checked.
namespace Aliyun.OSS;

public class OssClient
{
    private readonly string _root;

    public OssClient(string endpoint, string accessKeyId, string accessKeySecret) => _root = endpoint;

    public bool DoesObjectExist(string bucketName, string key) => File.Exists(PathOf(bucketName, key));

    public ObjectMetadata GetSimplifiedObjectMetadata(GetObjectMetadataRequest request)
    {
        var file = new FileInfo(PathOf(request.BucketName, request.Key));
        if (!file.Exists)
            throw new FileNotFoundException($"No such object: {request.BucketName}/{request.Key}");
        return new ObjectMetadata { ContentLength = file.Length, ObjectType = "Appendable" };
    }

    public AppendObjectResult AppendObject(AppendObjectRequest request)
    {
        var path = PathOf(request.BucketName, request.Key);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        using var file = new FileStream(path, FileMode.Append, FileAccess.Write);
        if (file.Length != request.Position)
            throw new InvalidOperationException($"Position {request.Position} is not equal to the object's length {file.Length}");
        request.Content.CopyTo(file);
        return new AppendObjectResult { NextAppendPosition = file.Length };
    }

    private string PathOf(string bucketName, string key) => Path.Combine(_root, bucketName, key);
}

public class ObjectMetadata
{
    public long ContentLength { get; set; }
    public string? ObjectType { get; set; }
    public string? ContentType { get; set; }
}

public class GetObjectMetadataRequest
{
    public GetObjectMetadataRequest(string bucketName, string key)
    {
        BucketName = bucketName;
        Key = key;
    }

    public string BucketName { get; }
    public string Key { get; }
}

public class AppendObjectRequest : GetObjectMetadataRequest
{
    public AppendObjectRequest(string bucketName, string key) : base(bucketName, key)
    {
    }

    public long Position { get; set; }
    public Stream Content { get; set; } = Stream.Null;
    public ObjectMetadata? ObjectMetadata { get; set; }
}

public class AppendObjectResult
{
    public long NextAppendPosition { get; set; }
}
