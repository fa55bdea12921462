using PelvaNix.Bloxels.EduWebservice;
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

// Encapsulates logic to create and manage login or other security credentials

public class Auth
{
    private bool _loggedIn;                     // Is the user authorized?
    private string _secret;                     // login or apikey
    private byte[] _secretBytes;                // used for hashing
    private string _user;                       // email or id from token

    public bool LoggedIn
    { get { return _loggedIn; } }

    // Creates credentials for a user that is not yet auhenticated.
    public static Auth CreateLoginAuth(string login, string password)
    {
        Debug.Log("Creating login auth");
        Auth auth = new Auth();
        auth._loggedIn = false;
        auth._user = login;
        // Escaping turns spaces into "+"; those and parentheses are then re-encoded, and the
        // "ESCAPE:" prefix marks the value as URL-escaped.
        auth._secret = UnityWebRequest.EscapeURL(password);
        auth._secret = auth._secret.Replace("+", "%20");
        auth._secret = auth._secret.Replace("(", "%28");
        auth._secret = auth._secret.Replace(")", "%29");
        auth._secret = "ESCAPE:" + auth._secret;

        return auth;
    }

    // Creates credentials to resume a previously authenticated session with an apikey
    public static Auth CreateRestoredAuth(string userId, string secretKey)
    {
        Auth auth = new Auth();
        auth._loggedIn = true;
        auth._user = userId;
        auth._secret = secretKey;
        auth._secretBytes = Encoding.UTF8.GetBytes(auth._secret);
        return auth;
    }

    // Return the current user login (can be email, or userId if logged in)
    public string UserId
    {
        get { return _user; }
    }

    /// <summary>
    /// Before login the header carries the escaped password; after login it carries an HMAC-SHA256
    /// of "1:" plus the lower-cased path, as lower-case hex.
    /// </summary>
    public void SignRequest(UnityWebRequest request)
    {
        if (_user != null)
        {
            if (_user.IndexOf('@') > -1)
            {
                // HTTP Header values do not allow any reserved characters. Do not need to escape the '@' for an email
                request.SetRequestHeader("bloxels-user", _user);
            }
            else
            {
                request.SetRequestHeader("bloxels-user", UnityWebRequest.EscapeURL(_user));
            }
        }

        if (_loggedIn)
        {
            Uri uri = new Uri(request.url);
            using (HMACSHA256 hash = new HMACSHA256(_secretBytes))
            {
                // Only the path is signed, so query string and body are not covered.
                byte[] sigBytes = hash.ComputeHash(Encoding.UTF8.GetBytes("1:" + uri.LocalPath.ToLower()));
                request.SetRequestHeader("bloxels-auth", string.Concat(Array.ConvertAll(sigBytes, b => b.ToString("X2"))).ToLower());
            }
        }
        else
        {
            request.SetRequestHeader("bloxels-auth", _secret ?? String.Empty);
        }


    }

    /// We need to pass in securityInfo rather than an educator or a user
    public void OnLogin(SecurityInfo securityInfo)
    {
        // Both token and user must be non-empty; otherwise the old credentials are kept but marked
        // as logged out.
        _loggedIn = !String.IsNullOrEmpty(securityInfo.token) && !String.IsNullOrEmpty(securityInfo.user);
        if (_loggedIn)
        {
            _user = securityInfo.user;
            _secret = securityInfo.token;
            _secretBytes = Encoding.UTF8.GetBytes(_secret);
        }
    }

    public void OnLogout()
    {
        _loggedIn = false;
        _user = null;
        _secret = null;
        _secretBytes = null;
    }
}
