// Stand-in for the NativeShare plug-in (the device's share sheet). There is no share sheet here:
// Share reports NotShared to the callback at once.

public class NativeShare
{
    public enum ShareResult
    {
        Unknown,
        Shared,
        NotShared
    }

    public delegate void ShareResultCallback(ShareResult result, string shareTarget);

    private ShareResultCallback _callback;

    public NativeShare SetTitle(string title)
    {
        return this;
    }

    public NativeShare SetSubject(string subject)
    {
        return this;
    }

    public NativeShare SetText(string text)
    {
        return this;
    }

    public NativeShare SetUrl(string url)
    {
        return this;
    }

    public NativeShare AddFile(string filePath, string mime = null)
    {
        return this;
    }

    public NativeShare SetCallback(ShareResultCallback callback)
    {
        _callback = callback;
        return this;
    }

    public void Share()
    {
        _callback?.Invoke(ShareResult.NotShared, null);
    }
}
