// Stand-in for the NativeShare plug-in (the device's share sheet). There is no share sheet here:
// Share keeps what it was given in NativeShare.shares and reports NotShared to the callback at once.
using System.Collections.Generic;

public class NativeShare
{
    public enum ShareResult
    {
        Unknown,
        Shared,
        NotShared
    }

    public delegate void ShareResultCallback(ShareResult result, string shareTarget);

    /// <summary>Stand-in's own: every share made, in order (Engine.Reset clears it).</summary>
    public static readonly List<NativeShare> shares = new List<NativeShare>();

    private ShareResultCallback _callback;

    public string title { get; private set; }
    public string subject { get; private set; }
    public string text { get; private set; }
    public string url { get; private set; }
    public List<string> files { get; } = new List<string>();

    public NativeShare SetTitle(string title)
    {
        this.title = title;
        return this;
    }

    public NativeShare SetSubject(string subject)
    {
        this.subject = subject;
        return this;
    }

    public NativeShare SetText(string text)
    {
        this.text = text;
        return this;
    }

    public NativeShare SetUrl(string url)
    {
        this.url = url;
        return this;
    }

    public NativeShare AddFile(string filePath, string mime = null)
    {
        files.Add(filePath);
        return this;
    }

    public NativeShare SetCallback(ShareResultCallback callback)
    {
        _callback = callback;
        return this;
    }

    public void Share()
    {
        shares.Add(this);
        _callback?.Invoke(ShareResult.NotShared, null);
    }
}
