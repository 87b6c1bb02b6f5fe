using System.Collections;
using UnityEngine;

/// <summary>
///     A player as the game shows him: the player himself, his friends and the leaderboard.
/// </summary>
public class SocialData
{
    public string ViewerId { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    // The address of the photo.
    public string Photo { get; set; }
    public int Points { get; set; }
    public int Stars { get; set; }
    public Texture2D PhotoImg { get; set; }

    /// <summary>
    ///     The photo of one of the game's own avatars (Resources "Avatars/avatar1".."avatar10"),
    ///     shown until the photo from the address arrives.
    /// </summary>
    public Texture2D CreatePhoto(string avatar)
    {
        if (avatar != string.Empty)
            PhotoImg = Resources.Load("Avatars/avatar" + avatar) as Texture2D;
        return PhotoImg;
    }

    public IEnumerator DownloadPhoto()
    {
        WWW www = new WWW(Photo);
        yield return www;
        if (string.IsNullOrEmpty(www.error))
            PhotoImg = www.texture;
    }
}
