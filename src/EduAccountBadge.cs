/*
 * Shows the signed-in education account as a badge with a username, a class name and a 13x13
 * avatar. AccountBadge bundles those three values and compares them field by field;
 * InvalidAccountBadge, with all three null, marks that no account is stored. On enable the badge
 * reads the stored badge from the session prefs. It then either hides itself by scaling to zero,
 * or fills its texts and copies the avatar pixels into one reusable single-channel texture created
 * in AwakeInit. While enabled it also listens for scene loads and shows its background only in the
 * scene named HomeEDU.
 */
using PelvaNix.Utilities;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Bloxels.DataStructures;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public struct AccountBadge : IEquatable<AccountBadge>
{
    public string classname;
    public string username;
    public Frame userAvatar;

    public AccountBadge(string classname, string username, Frame avatar)
    {
        this.classname = classname;
        this.username = username;
        userAvatar = avatar;
    }

    public bool Equals(AccountBadge other)
    {
        return classname == other.classname
            && username == other.username
            && userAvatar == other.userAvatar;
    }

    public override string ToString()
    {
        return $"<color=orange>{username}</color> as part of the <color=orange>{classname}</color> class using an avatar of <color=orange>{userAvatar.blockColors.Length}</color> bytes";
    }
    /// <summary>
    /// OnEnable compares the stored badge against this to detect that no account badge is stored.
    /// </summary>
    public static AccountBadge InvalidAccountBadge = new AccountBadge(null, null, null);
}

public class EduAccountBadge : SingletonComponent<EduAccountBadge>
{
    [HideInInspector] public RectTransform rect;

    public TextMeshProUGUI usernameText;
    public TextMeshProUGUI classroomNameText;
    public RawImage avatarImage;

    [SerializeField] private Image _background;
    public Image Background { get { return _background; } }

    [SerializeField] private UIInteractable _interactionReceiver;
    public UIInteractable Interactable { get { return _interactionReceiver; } }

    private Texture2D _texture;
    public Sprite UserSprite { get; private set; }

    protected override void AwakeInit()
    {
        rect = transform as RectTransform;

        // One 13x13 Alpha8 texture is made once and refilled on each Activate, so the sprite and
        // the avatar image keep pointing at the same object.
        _texture = new Texture2D(13, 13, TextureFormat.Alpha8, false)
        {
            filterMode = FilterMode.Point,
            wrapMode = TextureWrapMode.Clamp
        };

        UserSprite = Sprite.Create(_texture, new Rect(0f, 0f, 13f, 13f), new Vector2(0.5f, 0.5f));
    }

    private void OnEnable()
    {
        SceneManager.sceneLoaded += HandleSceneLoaded;

        if (UserSessionPrefs.GetAccountBadge().Equals(AccountBadge.InvalidAccountBadge))
        {
            DeActivate();
            return;
        }

        Activate(UserSessionPrefs.GetAccountBadge());
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= HandleSceneLoaded;
    }

    private void HandleSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        Background.enabled = (scene.name == "HomeEDU");
    }

    public void Activate(AccountBadge accountBadge)
    {
        rect.localScale = Vector3.one;

        SetName(accountBadge.username);
        SetClassName(accountBadge.classname);

        // A null avatar still shows the name and class, but leaves whatever the texture last held.
        if(accountBadge.userAvatar == null)
        {
            Debug.Log("This badge has a null avatar");
            return;
        }

        // The buffer holds 13*13 = 169 bytes, so only a 13x13 avatar passes; a 16x16 frame (256)
        // throws here before any pixels change.
        if (_byteBuffer.Length != accountBadge.userAvatar.width * accountBadge.userAvatar.height)
        {
            throw new Exception($"Byte Buffer ({_byteBuffer.Length}) is not the same size as the avatar, [{accountBadge.userAvatar.width}, {accountBadge.userAvatar.height}]");
        }
        accountBadge.userAvatar.GetRawTextureData(_byteBuffer);

        _texture.LoadRawTextureData(_byteBuffer);
        _texture.Apply();

        avatarImage.texture = _texture;
    }

    public void DeActivate()
    {
        rect.localScale = Vector3.zero;
    }

    public void SetName(string name)
    {
        usernameText?.SetText(name);
    }

    public void SetClassName(string classroomName)
    {
        classroomNameText?.SetText(classroomName);
    }

    private void HandleUserSelect(User student, Classroom classroom)
    {
        SetName(student.username);
        SetClassName(classroom.classname);
    }

    public void UpdateBadge(Texture texture)
    {
        // Copying a texture onto itself is skipped; otherwise the source is copied into the
        // texture the image already shows, which must be a Texture2D for the cast.
        if (avatarImage.texture == texture)
        {
            return;
        }

        Graphics.CopyTexture(texture, avatarImage.texture);
        ((Texture2D)avatarImage.texture).Apply();
    }

    /// <summary>
    /// Reused scratch space for avatar pixels, sized to match the 13x13 texture.
    /// </summary>
    private byte[] _byteBuffer = new byte[13*13];

}
