/*
 * Declares the payload shapes for favorite updates and play counts, and a generic server reply
 * that bundles an error, typed data and response headers. The reply's constructor reads the
 * previous-page and next-page headers once and exposes them as boolean flags.
 */
using System.Collections.Generic;
using PelvaNix.Bloxels.EduWebservice;
using UnityEngine;

namespace PelvaNix.Bloxels.PlayAndShare
{
  [System.Serializable]
  public sealed class UpdateFavoritesResponse
  {
    public string[] favorites;
  }

  public sealed class PlayCountResponse
  {
    public int playCount;
  }

  public class ServerResponse<T>
  {
    private const string PREVIOUS_PAGE_HEADER = "previous-page";
    private const string NEXT_PAGE_HEADER = "next-page";

    public ServerError error;
    public T data;
    public Dictionary<string, string> responseHeaders;

    private bool _hasNextPageResults;
    public bool HasNextPageResults => _hasNextPageResults;

    private bool _hasPreviousPageResults;
    public bool HasPreviousPageResults => _hasPreviousPageResults;

    private string _tmpPreviousResultString;
    private string _tmpNextResultString;

    public ServerResponse (ServerError error, T data, Dictionary<string, string> responseHeaders)
    {
      this.error = error;
      this.data = data;
      this.responseHeaders = responseHeaders;

      // Missing headers (error responses carry none), or an unparsable one, leave the paging flag false.
      if (this.responseHeaders != null && this.responseHeaders.TryGetValue(PREVIOUS_PAGE_HEADER, out _tmpPreviousResultString))
      {
        // bool.TryParse ignores case, so a header value of "TRUE" yields true; the temp string
        // fields only hold the raw header for this parse.
        bool.TryParse(_tmpPreviousResultString, out _hasPreviousPageResults);
      }

      if (this.responseHeaders != null && this.responseHeaders.TryGetValue(NEXT_PAGE_HEADER, out _tmpNextResultString))
      {
        bool.TryParse(_tmpNextResultString, out _hasNextPageResults);
      }
    }
  }
}
